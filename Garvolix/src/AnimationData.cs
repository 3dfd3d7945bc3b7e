using System;
using System.Collections.Generic;

using UnityEngine;
using ELVIVEX;
using NanoUtils;

#region AnimationData
	/// <summary>
	/// Holds all the data for an Icon animation. All animations for the base game are done with this class.
	/// </summary>
	public class AnimationData {
		#region Public Members
		/// <summary>
		/// An array of all the resources that are being awared by the animations. <see cref="GameResource"/> is a class and not an enum.
		/// </summary>
		/// <value>The resources.</value>
		public GameResource[] Resources { get; private set; }

		/// <summary>
		/// The starting positions of the particule systems. Same length as <see cref="Resources"/>
		/// </summary>
		/// <value>The starting positions.</value>
		public Vector2[] StartingPositions { get; private set; }

		/// <summary>
		/// The end position of the initial animation (the particle travel). Same length as <see cref="Resources"/>
		/// </summary>
		/// <value>The end positions.</value>
		public Vector3[] EndPositions { get; private set; }

		/// <summary>
		/// The end value of the resource after animation completes. Same length as <see cref="Resources"/>
		/// </summary>
		/// <value>The new values.</value>
		public int[] NewValues { get; private set; }

		/// <summary>
		/// The rewarded / substracted value. Same length as <see cref="Resources"/>
		/// </summary>
		/// <value>The by values.</value>
		public int[] ByValues { get; private set; }

		/// <summary>
		/// The delay that each particle system will wait before being launched.
		/// </summary>
		/// <value>The delays.</value>
		public float[] Delays { get; private set; }
		#endregion
		#region Protected/Private Members
		/// <summary>
		/// Starting position per resource; InitWithResourceMap falls back to the Experience entry
		/// for any resource missing here, so every map used must hold that key.
		/// </summary>
		private Dictionary<GameResource, Vector2> positionsByResource;
		#endregion
		#region Creation methods

		/// <summary>
		/// Primary create method. Each animation should have a different starting position.
		/// <example>
		/// <code>
		/// Dictionary<GameResource, Vector2> startPositions = new Dictionary<GameResource, Vector2>();
    	///  startPositions.Add(GameResource.Cash, mTargetPosition+new Vector2(50f,50f));
		/// 	startPositions.Add(GameResource.Gems, mTargetPosition+new Vector2(100f,25f));
		/// 	startPositions.Add(GameResource.Tourists, mTargetPosition+new Vector2(-150f,-25f));
		/// var animationData = AnimationData.Create(startPosition, runtimeData);
		/// </code>
		/// </example>
		/// </summary>
		/// <returns>The animation data.</returns>
		/// <param name="startingPositionsMap">Starting positions map. Should always contain position for GameResource.Experience.</param>
		/// <param name="resourceMap">Resource map.<see cref="ResourceDictionary.GetResourceMap()"/>
		/// <code>
		/// 			startPositions.Add(GameResource.Cash, mTargetPosition);
		/// 			startPositions.Add(GameResource.Experience, mTargetPosition);
		/// 			startPositions.Add(GameResource.Gems, mTargetPosition);
		/// 			startPositions.Add(GameResource.Gold, mTargetPosition);
		/// 			startPositions.Add(GameResource.Stars, mTargetPosition);
		/// 			startPositions.Add(GameResource.Tourists, mTargetPosition);
		/// </code>
		/// </param>
		public static AnimationData Create(Dictionary<GameResource, Vector2> startingPositionsMap, Dictionary<GameResource, int> resourceMap)
		{
			var ad = new AnimationData();
			// The caller's dictionary is kept by reference, not copied.
			ad.positionsByResource = startingPositionsMap;
			ad.InitWithResourceMap(resourceMap);
			return ad;
		}
		/// <summary>
		/// This version does not take a rewardMap nor a Dictionary of resource:position.
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="startingPosition">Starting position.</param>
		/// <param name="resourceMap">Resource map.<see cref="ResourceDictionary.GetResourceMap()"/></param>
		/// <param name="isFixed">If set to <c>true</c> is fixed. This will give crossing particles in the animation.</param>
		public static AnimationData Create(Vector2 startingPosition, Dictionary<GameResource, int> resourceMap, bool isFixed = false)
		{
			var ad = new AnimationData();
			ad.RefreshPositionsAroundCenter(startingPosition, isFixed);
			ad.InitWithResourceMap(resourceMap);
			return ad;
		}

		/// <summary>
		/// This version allow you to use you own GameResource:Position dictionary.
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="reward">Reward.</param>
		/// <param name="startingPositionsMap">Resource:Position dictionary.</param>
		public static AnimationData Create(ResourceDictionary reward, Dictionary<GameResource, Vector2> startingPositionsMap)
		{
			var ad = new AnimationData();
			ad.positionsByResource = startingPositionsMap;
			ad.InitWithResourceMap(reward.GetResourceMap());
			return ad;
		}

		/// <summary>
		/// This version allow you to use you own GameResource:Position dictionary.
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="resourceMap">Resource map.<see cref="ResourceDictionary.GetResourceMap()"/></param>
		/// <param name="startingPositionsMap">Resource:Position dictionary.</param>
		public static AnimationData Create(Dictionary<GameResource, int> resourceMap, Dictionary<GameResource, Vector2> startingPositionsMap)
		{
			var ad = new AnimationData();
			ad.positionsByResource = startingPositionsMap;
			ad.InitWithResourceMap(resourceMap);
			return ad;
		}
		/// <summary>
		/// Use this methods, and specify a single starting position. All startings position will be the same.
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="reward">Reward.</param>
		/// <param name="startingPosition">Starting position.</param>
		public static AnimationData Create(ResourceDictionary reward, Vector2 startingPosition)
		{
			var ad = new AnimationData();
			ad.positionsByResource = new Dictionary<GameResource, Vector2>();
			var i = 0;
			// Offsets are tiny (0.02 units) so the particles start almost together but leave in
			// different directions.
			var initialDirection = new Vector3(-0.02f,0f,0f);
			foreach (GameResource resource in GameResource.Values)
			{
				// Positions are spread around a circle by angle i around the z axis.
				ad.positionsByResource.Add(resource, startingPosition+(Vector2)(Quaternion.AngleAxis(i,Vector3.forward)*initialDirection));
				// The step divides 360 by the number of entries added so far, not by the total, so
				// the angles are uneven: after one entry the step is 360, after two it is 180,
				// after three 120.
				i+=(int)(360/ad.positionsByResource.Count);
			}
			ad.InitWithResourceMap(reward.GetResourceMap());
			return ad;
		}
		public static AnimationData Create(ResourceDictionary reward, Vector2 startingPosition, float spacing)
		{
			var ad = new AnimationData();
			ad.positionsByResource = new Dictionary<GameResource, Vector2>();
			var map = reward.GetResourceMap();
			var i = 0;
			// Centres the column on startingPosition: with 3 resources and spacing 10, centerness
			// is 10, giving y offsets +10, 0 and -10.
			var centerness = (map.Count - 1) * spacing * 0.5f;
			foreach (var pair in map)
			{
				// Entries go top to bottom in the map's enumeration order.
				ad.positionsByResource.Add(pair.Key, startingPosition - new Vector2(0f, spacing * i++ - centerness));
			}
			ad.InitWithResourceMap(map);
			return ad;
		}
		#endregion
		/// <summary>
		/// Fills all six arrays in step so index i refers to the same resource in each.
		/// </summary>
		private void InitWithResourceMap(Dictionary<GameResource, int> map)
		{
			InitArrays(map.Count);
			var i = 0;
			foreach (var pair in map)
			{
				// NewValues is read from the current transaction state, so the transaction must
				// already be applied for it to be the value after the reward.
				var newValue = TransactionManager.Instance.Get(pair.Key);
				Resources[i] = pair.Key;
				ByValues[i] = pair.Value;
				NewValues[i] = newValue;
				Delays[i] = 0f;
				// Throws if neither the resource nor Experience has a starting position.
				StartingPositions[i] = (positionsByResource.ContainsKey(pair.Key)) ? positionsByResource[pair.Key] : positionsByResource[GameResource.Experience];
				// Z is flattened so particles travel on the UI plane.
				EndPositions[i] = MenuManager.Instance.PositionOfResource(pair.Key).SetZ(0f);
				i++;
			}
		}
		/// <summary>
		/// Plays this animation.
		/// </summary>
		public void Play()
		{
			MenuManager.Instance.PlayIconAnimation(this);
		}
		/// <summary>
		/// Play this animation with a delay. <example><code>AnimationData.PlayDelayed(()=> this.Rewards, this.DelayAfterAnimation);</code></example>
		/// </summary>
		/// <param name="getData">Method to get AnimationData. Doesn't need to be lazy loaded. See example.</param>
		/// <param name="delay">Delay before playing the animation.</param>
		public static void PlayDelayed(Func<AnimationData> getData, float delay)
		{
			MenuManager.Instance.PlayIconAnimation(getData, delay);
		}

		/// <summary>
		/// Refreshs the positions around center. Call this method to have the starting positions generated again, maybe between Play() calls.
		/// </summary>
		/// <param name="center">Center.</param>
		protected void RefreshPositionsAroundCenter(Vector2 center, bool isFixed = false)
		{
			var i = 0;
			var initialDirection = new Vector3(-0.02f,0f,0f);
			positionsByResource = new Dictionary<GameResource, Vector2>();
			foreach (GameResource resource in GameResource.Values)
			{
				if (isFixed)
					positionsByResource.Add(resource, center);
				else
				{
					positionsByResource.Add(resource, center+(Vector2)(Quaternion.AngleAxis(i,Vector3.forward)*initialDirection));
					// Same uneven angle step as in Create: it divides by the count so far, not the
					// total.
					i+=(int)(360/positionsByResource.Count);
				}
			}
		}
		/// <summary>
		/// Replaces all arrays, discarding any earlier contents.
		/// </summary>
		private void InitArrays(int size)
		{
			Resources = new GameResource[size];
			StartingPositions = new Vector2[size];
			EndPositions = new Vector3[size];
			NewValues = new int[size];
			ByValues = new int[size];
			Delays = new float[size];
		}
	}
#endregion
