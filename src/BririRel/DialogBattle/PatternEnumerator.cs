/*
 * Steps through one projectile pattern. For each step it gives the spec, a direction relative to a
 * random reference direction, and an object from the matching pool. MoveNext must be called before
 * Current is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BririRel.Serialization.Schema;


namespace BririRel.DialogBattle {
	public class PatternEnumerator: IEnumerator<ProjectilePatternSpecification> {
		private readonly ProjectilePatternSpecification[] pattern;
		private int currentIterationPosition = -1;

		private Direction referenceDirection;
		private ObjectPool[] projectilePools;
		private ObjectPool[] shuffledProjectilePools;

		public PatternEnumerator(ProjectilePatternSpecification[] pattern, ObjectPool[] pools) {
			this.pattern = pattern;
			projectilePools = pools;
			// Only pools 0 and 1 stay, reordered by Shuffle, so Random1 and Random2 map to those
			// two pools in an order fixed for this enumerator.
			shuffledProjectilePools = pools
				.Select(pool => pool)
				.Where((pool, i) => i != 2 && i != 3) // skip circle and shy
				.ToArray()
				.Shuffle();
			// Random.Range excludes its upper bound, so the value is 1 to 4.
			this.referenceDirection = (Direction)UnityEngine.Random.Range(1, 5);
		}

		public ProjectilePatternSpecification Current {
			get { return pattern[currentIterationPosition]; }
		}

		public Direction CurrentDirection {
			// Pattern directions are stored as shifts from the reference direction picked in the
			// constructor.
			get { return referenceDirection.Shift(Current.directionShift); }
		}

		public GameObject CurrentProjectile {
			get {
				switch(Current.type) {
					case ProjectileTyp.Deflectable:
						return projectilePools[0].GetObject();
					case ProjectileTyp.Shootable:
						return projectilePools[1].GetObject();
					case ProjectileTyp.Circle:
						return projectilePools[2].GetObject();
					case ProjectileTyp.Shy:
						return projectilePools[3].GetObject();
					case ProjectileTyp.Random1:
						return shuffledProjectilePools[0].GetObject();
					case ProjectileTyp.Random2:
						return shuffledProjectilePools[1].GetObject();
					default:
						Debug.LogWarning($"Unknown projectile pattern type '{Current.type}' was detected, fallback to random typ 1.");
						// Unknown types draw from the deflectable pool.
						return projectilePools[0].GetObject();
				}
			}
		}

		object IEnumerator.Current => Current;

		public bool MoveNext() {
			return ++currentIterationPosition < pattern.Length;
		}

		public void Reset() {
			currentIterationPosition = -1;
		}

		public void Dispose() {
		}
	}
}
