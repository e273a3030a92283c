/*
 * Plays or stops particle systems, children included, chosen by their index in the serialized
 * list. The two stop methods differ only in whether live particles are cleared. An out-of-range
 * index throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemControls : MonoBehaviour {
    [SerializeField]
    private List<ParticleSystem> particleSystems;

    public void StartParticleSystem(int index) {
        particleSystems[index].Play(true);
    }

    public void StopCharmParticleSystem(int index) {
        particleSystems[index].Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    public void StopCharmParticleSystemAndClear(int index) {
        particleSystems[index].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
