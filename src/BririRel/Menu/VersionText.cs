/*
 * Declares a component with no members, so attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BririRel.State;

namespace BririRel.Menu
{
    public class VersionText : MonoBehaviour
    {

    }
}
