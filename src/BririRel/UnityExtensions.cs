/*
 * Maps a Direction onto an Animator's InputX and InputY float parameters so it can pick the
 * matching facing animation. The animator's parameter list is checked first, and nothing is set
 * unless both names exist.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel
{
    public static class UnityExtensions
    {
        /// <summary>
        /// animates the parameters in the animator to fit to direction
        /// requires paramaters InputX and InputY in animator
        /// </summary>
        /// <param name="anim"></param>
        /// <param name="direction"></param>
        public static void AnimateByDirection(this Animator anim, Direction direction)
        {
            // The names are collected again on every call. If either float is missing, no
            // parameter is written and a warning is logged.
            HashSet<string> parameterNames = new HashSet<string>(anim.parameters.Select((param) => param.name));
            if (parameterNames.Contains("InputX") && parameterNames.Contains("InputY"))
            {
                // Each case writes a unit vector with y pointing up, so Down gives (0, -1) and Up
                // gives (0, 1). None, or any other value, falls to default and leaves the previous
                // values in place, which keeps the last facing.
                switch (direction)
                {
                    //no animation for direction none
                    default: break;
                    case Direction.Right:
                        anim.SetFloat("InputX", 1);
                        anim.SetFloat("InputY", 0);
                        break;
                    case Direction.Down:
                        anim.SetFloat("InputX", 0);
                        anim.SetFloat("InputY", -1);
                        break;
                    case Direction.Left:
                        anim.SetFloat("InputX", -1);
                        anim.SetFloat("InputY", 0);
                        break;
                    case Direction.Up:
                        anim.SetFloat("InputX", 0);
                        anim.SetFloat("InputY", 1);
                        break;
                }
            }
            else
            {
                Debug.LogWarning("Movement animation was not possible. The variables 'InputX' and 'InputY' are not available for the given animator.");
            }
        }
    }
}
