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
            // Throws if any of the three strings on this object is null.
            return other != null && other.redirect.Equals(redirect) && other.target.Equals(target) &&
                   other.resolve.Equals(resolve);
        }

        public override bool Equals(object obj)
        {
            // Casting any other type throws instead of returning false.
            return Equals((AnimationRedirector) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // base.GetHashCode is per instance, so equal redirectors can still hash
                // differently.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (redirect != null ? redirect.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (target != null ? target.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (resolve != null ? resolve.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
