/*
 * Holds on/off flags and sprites for three desk prop slots and reaches their renderers through the
 * first three children; it also runs in edit mode.
 */
using System;
using UnityEngine;

namespace BririRel.Environment {
    [ExecuteInEditMode]
    public class DeskProps : MonoBehaviour {
        public bool hasLeftProp = true, hasMiddleProp, hasRightProp = true;
        public Sprite leftProp, middleProp, rightProp;

        /// <summary>
        /// Child order defines the slots: index 0 is left, 1 is middle and 2 is right.
        /// </summary>
        private SpriteRenderer LeftPropComponent => transform.GetChild(0).GetComponent<SpriteRenderer>();
        private SpriteRenderer MiddlePropComponent => transform.GetChild(1).GetComponent<SpriteRenderer>();
        private SpriteRenderer RightPropComponent => transform.GetChild(2).GetComponent<SpriteRenderer>();

        void Update() {

        }
    }
}
