/*
 * Shows the player's status badge from game-state flags each time the component is enabled, with
 * politician taking priority over visitor. Without showNoStatus, the image is hidden when neither
 * flag is set. With it, the image's enabled state is left as is and the noStatus sprite is shown
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using BririRel.State;

namespace BririRel.Menu
{
    public class StatusBadge : MonoBehaviour
    {
        [SerializeField] bool showNoStatus = false;
        [SerializeField] Sprite noStatus = default;
        [SerializeField] Sprite visitorBadge = default;
        [SerializeField] Sprite politicianBadge = default;

        Image image;

        void Awake()
        {
            image = GetComponent<Image>();
        }

        void OnEnable()
        {
            bool visitor = GameState.Instance.GetFlagValue("ia/player/visitor");
            bool politician = GameState.Instance.GetFlagValue("ia/player/politician");

            if (!showNoStatus)
                image.enabled = visitor || politician;

            if (politician)
                image.sprite = politicianBadge;
            else if (visitor)
                image.sprite = visitorBadge;
            else if (showNoStatus)
                image.sprite = noStatus;
        }
    }
}
