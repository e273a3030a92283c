/*
 * List row for one collectible: holds the collectible ID that the collectible menu reads back on
 * selection, and sets its label text and icon sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Button))]
    public class CollectibleMenuEntry : MonoBehaviour
    {
        [SerializeField]
        private Button buttonComponent;
        [SerializeField]
        private TextMeshProUGUI textComponent;
        [SerializeField]
        private Image imageComponent;

        public string collectibleId;

        public void SetText(string text) => textComponent.SetText(text);
        public void SetImage(Sprite sprite) => imageComponent.sprite = sprite;
    }
}
