/*
 * Holds three strings (redirect, target and resolve) on a component and gives it value equality.
 * Two redirectors are equal when all three strings match, and the hash uses the same three
 * strings, so equal instances work as keys in hashed collections.
 */
using System;
using UnityEngine;

namespace BririRel.Interactable
{
    public class AnimationRedirector : MonoBehaviour, IEquatable<AnimationRedirector>
    {
        public string redirect;
        public string target;
        public string resolve;

        public bool Equals(AnimationRedirector other)
        {
            return other != null && other.redirect.Equals(redirect) && other.target.Equals(target) &&
                   other.resolve.Equals(resolve);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AnimationRedirector);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Built from the three strings alone, so equal redirectors hash alike.
                var hashCode = 0;
                // Each step multiplies the running value by 397 and XORs in the next string's
                // hash, so field order matters. Unchecked lets the multiply wrap instead of
                // throwing. With all three null the result is 0.
                hashCode = (hashCode * 397) ^ (redirect != null ? redirect.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (target != null ? target.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (resolve != null ? resolve.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
