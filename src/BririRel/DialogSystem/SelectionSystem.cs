/*
 * Defines the entry type for choice lists and an abstract text panel. In Awake the panel finds its
 * vertical layout group and selection marker among its children, and in Start it links them.
 * Subclasses decide how choices are displayed.
 */
using System;
using System.Collections.Generic;
using BririRel.HUD;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.DialogSystem
{
    public struct SelectionEntry
    {
        public readonly string text;
        public readonly Color color;
        public readonly string key;
        public readonly bool selectable;

        public SelectionEntry(string text, Color color = default, string key = "unknown_key", bool selectable = true)
        {
            this.text = text;
            // The all-zero default color (transparent black) is turned into white, so an entry
            // cannot ask for fully transparent black.
            this.color = color == default ? Color.white : color;
            this.key = key;
            this.selectable = selectable;
        }

        public static implicit operator string(SelectionEntry entry) => entry.text;

        /// <summary>
        /// A plain string becomes a white, selectable entry whose key is the text itself.
        /// </summary>
        public static implicit operator SelectionEntry(string text) => new SelectionEntry(text, default, text);
    }
    
    public abstract class SelectionSystem : TextPanel
    {
        protected RectTransform RT { get; set; }
        
        protected VerticalLayoutGroup SelectionList { get; set; }
        
        protected SelectionMarker SelectionMarker { get; set; }

        public Action<int> OnSelection
        {
            // Write-only and forwarded to the marker's OnSubmit, so it works only after Awake has
            // found the marker.
            set => SelectionMarker.OnSubmit = value;
        }
        
        public abstract void DisplaySelection(IList<SelectionEntry> choices, int defaultChoice = 0);


        protected override void Awake()
        {
            base.Awake();
            RT = GetComponent<RectTransform>();
            SelectionList = GetComponentInChildren<VerticalLayoutGroup>();
            SelectionMarker = GetComponentInChildren<SelectionMarker>();
        }

        /// <summary>
        /// Start runs after every Awake, so the list and marker are already found when they are
        /// linked. Overrides should call base.
        /// </summary>
        protected virtual void Start()
        {
            SelectionMarker.AssociatedList = SelectionList;
        }
    }
}
