/*
 * Marks the Graphic's vertices dirty every frame, so its mesh and any mesh effects are rebuilt
 * every frame. Reset fills the reference in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDirty : MonoBehaviour
{
    public Graphic m_graphic;

    void Reset()
    {
        m_graphic = this.GetComponent<Graphic>();
    }

    void Update()
    {
        m_graphic.SetVerticesDirty();
    }
}
