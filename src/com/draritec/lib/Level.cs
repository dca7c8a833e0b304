/*
 * Tracks one level's progress (lock state, completion, best score, best time, stars) plus
 * free-form metadata, and persists it in PlayerPrefs. The setters only move values forward:
 * unlock, complete, raise score or stars, lower time. Each accepted change sets dirty, so a save
 * writes only after something changed. Completing a level also unlocks the next one through
 * Levels.Next. Loading writes the backing fields directly and clears dirty only when all five keys
 * exist.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.draritec.lib
{
	public class Level
	{
		private Dictionary<string,object> metadata = new Dictionary<string, object>();
		/// <summary>
		/// Starts true so a level with no saved keys is written on its first save.
		/// </summary>
		private bool dirty = true;
		public string id { get; set; } // unique id -- reverse DNS or UUID
		public int idx { get; set; } // index in array
		public int number { get; set; } // number to display
		public string title { get; set; }
		public int unlockAhead { get; set; }
		public Level()
		{    // defaults (can be overriden in level database)
			unlockAhead = -1; // unlock all
		}

		private bool _locked = true;
		public bool locked {
			set {
				// Setting true is ignored, so once unlocked a level stays unlocked through this
				// property.
				if (value) return; // can only unlock
				_locked = value;
				dirty = true;
			}
			get { return _locked; }
		}

		// this is the only field that auto-unlocks ...
		// locking and unlocking of levels follows a rule
		private bool _completed;
		public bool completed {
			set {
				if (!value) return; // can only set to true
				_completed = value;
				locked = false;
				dirty = true;
				// The final level is skipped because it has no following level by index.
				if (!isFinalLevel) {
					next.locked = false;
				}
			}
			get { return _completed; }
		}

		private int _score;
		public int score {
			set  {
				if (value <= _score) return; // can only raise score
				_score = value;
				dirty = true;
			}
			get { return _score; }
		}

		/// <summary>
		/// MaxValue start means any real first time, such as 42.5, is lower and gets accepted.
		/// </summary>
		private float _time = float.MaxValue;
		public float time {
			set  {
				if (value >= _time) return; // can only lower time
				_time = value;
				dirty = true;
			}
			get { return _time; }
		}

        private int _stars = 0;
        public int stars
        {
            set {
                if ( value <= _stars )
                    return; // can only add stars
                _stars = value;
                dirty = true;
            }
            get { return _stars; }
        }

        public Level next { get { return Levels.Next( this ); } }
		public Level prev { get { return Levels.Prev( this ); } }
		public bool   isFinalLevel
		{
			// Depends on idx matching this level's position in Levels.all.
			get { return idx == Levels.all.Count - 1 ? true : false; }
		}

		public Level SetMeta( string key , string val )
		{
			// Inserts or overwrites; the value is boxed as the overload's type, which GetMeta must
			// later request exactly.
			if ( !metadata.ContainsKey(key) ) {
				metadata.Add(key,val);
			}
			metadata[key] = val;
			return this;
		}
		
		public Level SetMeta( string key , int val )
		{
			if ( !metadata.ContainsKey(key) ) {
				metadata.Add(key,val);
			}
			metadata[key] = val;
			return this;
		}
		
		public Level SetMeta( string key , float val )
		{
			if ( !metadata.ContainsKey(key) ) {
				metadata.Add(key,val);
			}
			metadata[key] = val;
			return this;
		}

		public Level SetMeta( string key , bool val )
		{
			if ( !metadata.ContainsKey(key) ) {
				metadata.Add(key,val);
			}
			metadata[key] = val;
			return this;
		}

		public T GetMeta<T>( string key )
		{
			if ( !metadata.ContainsKey(key) ) {
				return default(T);
			}
			// A missing key yields default(T), but a stored int read as float throws
			// InvalidCastException on unboxing.
			return (T)metadata[key];
		}

		// this is a no-op if no changes were recorded ...
		public void SaveToPlayerPrefs()
		{
			SaveToPlayerPrefs(true);
		}

		/// <summary>
		/// With saveNow false the keys are set but not flushed and no event is sent, yet dirty is
		/// still cleared, so a later save is a no-op until another change.
		/// </summary>
		public void SaveToPlayerPrefs( bool saveNow )
		{
			if (!dirty) return;

			// Keys are prefix + id + field name, e.g. prefix "s." and id "a" give "s.alocked".
			PlayerPrefs.SetInt( Levels.savePrefix + id + "locked"    , (locked ? 1 : 0) );
			PlayerPrefs.SetInt( Levels.savePrefix + id + "completed" , (completed ? 1 : 0) );
			PlayerPrefs.SetInt( Levels.savePrefix + id + "score"     , score );
			PlayerPrefs.SetFloat( Levels.savePrefix + id + "time"    , time );
            PlayerPrefs.SetInt( Levels.savePrefix + id + "stars", stars);

            if ( saveNow ) {
				PlayerPrefs.Save();
				Events.Send("levels_progress_changed");
			}

			dirty = false;
		}

		// if any of the player prefs are missing, we don't initiat dirty=false ...
		public void LoadFromPlayerPrefs()
		{
			bool loaded = true;

			// read or init to defaults
			if ( !PlayerPrefs.HasKey( Levels.savePrefix + id + "locked" ) ) {
				loaded = false;
			} else {
				// Backing fields are written directly so the forward-only setters cannot block
				// restoring saved values.
				_locked = (PlayerPrefs.GetInt( Levels.savePrefix + id + "locked" ) == 1 ? true : false);
			}

			if ( !PlayerPrefs.HasKey( Levels.savePrefix + id + "completed" ) ) {
				loaded = false;
			} else {
				_completed = (PlayerPrefs.GetInt( Levels.savePrefix + id + "completed" ) == 1 ? true : false);
			}
			
			if ( !PlayerPrefs.HasKey( Levels.savePrefix + id + "score" ) ) {
				loaded = false;
			} else {
				_score = PlayerPrefs.GetInt ( Levels.savePrefix + id + "score" );
			}

            if (!PlayerPrefs.HasKey(Levels.savePrefix + id + "stars")) {
                loaded = false;
            }
            else {
                _stars = PlayerPrefs.GetInt(Levels.savePrefix + id + "stars");
            }

            if ( !PlayerPrefs.HasKey( Levels.savePrefix + id + "time" ) ) {
				loaded = false;
			} else {
				_time = PlayerPrefs.GetFloat( Levels.savePrefix + id + "time" );
			}
			
			// A partial load keeps dirty set, so the next save writes all five keys.
			if (loaded) dirty = false;
		}
	}
}
