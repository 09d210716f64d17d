/*
 * Keeps the player's persisted state and boosters: Update runs a caller-supplied change on the
 * single State and then, unless save is false, hands it to the assigned saveHandler, which does
 * nothing when unset. Boosters load their icon once and cache it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PuzzleCore{
	[Global]
	public class User{

		public State state = new State();

		public void Update(Action<State> changeState, bool save = true){
			changeState(state);
			if(save){
				state.Save();
			}
		}

		public void Save(){
			state.Save();
		}

		[Serializable]
		public class State{

			public List<Booster> boosters = new List<Booster>();

			public int currentLevelNumber = 1;
			public bool audioEnabled;

			[NonSerialized]
			public GameResult gameResult;

			public Action<State> saveHandler;

			public void Save(){
				if(saveHandler != null){
					saveHandler(this);
				}
			}
		}
	}
	
	[Serializable]
	public class Booster{
		public int index;
		public string type;
		public int amount;
		public bool unlocked;
		/// <summary>
		/// Selection and unlock level are left out of serialized data.
		/// </summary>
		[NonSerialized]
		public bool selected;
		[NonSerialized]
		public int unlocksAtLevel;

		Sprite sprite;
		
		public static AssetProxy<Sprite> SetupProxyForBoosterSprite(string boosterType){
			return AssetLoader.LoadLater<Sprite>("Boosts/ui_icon_boost_" + boosterType.ToLower(), ".png");
		}
		
		public Sprite GetSprite(){
			return sprite ?? (sprite = AssetLoader.Load<Sprite>(SetupProxyForBoosterSprite(type), true));
		}

		/// <summary>
		/// Spending a booster also deselects it, so IsActive stays false until it is selected
		/// again.
		/// </summary>
		public void Use(){
			amount--;
			selected = false;
		}

		public bool IsActive(){
			return amount > 0 && selected;
		}
	}
}
