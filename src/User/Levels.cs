/*
 * Tracks completion and stars for a fixed, ordered list of level definitions, exposed as a
 * read-only list in that order. The constructor creates one Level per definition and forwards each
 * level's Completed and Won events through LevelCompleted and LevelWon, with the level attached.
 * Unlocking follows from that order: a level is open when it is not yet completed and is either
 * the first level or follows a completed one. Save and Load persist each level's state, keyed by
 * its definition's UniqueId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

namespace User
{
    public class Levels : ISaveable, IList<Levels.Level>
    {
        [Serializable]
        public class LevelsData
        {
            [SerializeField]
            private List<LevelData> _levels;

            public List<LevelData> Levels { get { return _levels; } }

            /// <summary>
            /// Returns null when no definition has the id; Load skips such entries.
            /// </summary>
            public LevelData FindLevel(string id)
            {
                return _levels.Find(d => d.UniqueId == id);
            }
        }

        public event Action<Level> LevelCompleted;
        public event Action<Level> LevelWon;

        /// <summary>
        /// Returns null rather than throwing for a definition that is not listed, unlike the int
        /// indexer.
        /// </summary>
        public Level this[LevelData data] { get { return _levels.ContainsKey(data) ? _levels[data] : null; } }

        public int Count { get { return _data.Levels.Count; } }
        public bool IsReadOnly { get { return true; } }

        private Dictionary<LevelData, Level> _levels;
        private LevelsData _data;

        public Level this[int index]
        {
            get { return _levels[_data.Levels[index]]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// State for one level; outside of Load, Win is the only way to change it.
        /// </summary>
        public class Level : ISaveable
        {
            public event Action Completed;
            public event Action Won;

            public LevelData Data { get { return _data; } }
            public bool IsCompleted { get; private set; }
            public int Stars { get; private set; }

            private LevelData _data;

            public Level(LevelData data)
            {
                _data = data;
            }

            /// <summary>
            /// Returns null when the definition is not of type T.
            /// </summary>
            public T GetData<T>() where T : LevelData
            {
                return _data as T;
            }

            public void Win()
            {
                Win(3);
            }

            /// <summary>
            /// Completed fires only on the first win, while Won fires on every win. Stars is
            /// overwritten each time, so a later win with fewer stars lowers it.
            /// </summary>
            public void Win(int stars)
            {
                var wasCompleted = IsCompleted;
                IsCompleted = true;
                Stars = stars;

                if (!wasCompleted && Completed != null)
                {
                    Completed();
                }

                if (Won != null)
                {
                    Won();
                }
            }

            #region Save

            private enum SaveTag
            {
                Completed,
                Stars
            }

            public SaveValue Save(SaveDocument document)
            {
                return new SaveObject() {
                        { SaveTag.Completed, IsCompleted },
                        { SaveTag.Stars, Stars }
                    };
            }

            /// <summary>
            /// Sets the properties directly, so loading raises neither Completed nor Won.
            /// </summary>
            public void Load(SaveValue saveValue, SaveDocument document)
            {
                var save = saveValue as SaveObject;
                if (save != null)
                {
                    Stars = save[SaveTag.Stars];
                    IsCompleted = save[SaveTag.Completed];
                }
            }

            #endregion
        }

        /// <summary>
        /// Lazy, in list order, and needs at least one level because it reads index 0. With
        /// completion flags [done, done, open, open] it yields only the third level; with [done,
        /// open, done, open] it yields the second and fourth.
        /// </summary>
        public IEnumerable<Level> UnlockedLevels
        {
            get
            {
                {
                    var level = _levels[_data.Levels[0]];
                    if (!level.IsCompleted)
                    {
                        yield return level;
                    }
                }

                for (var i = 0; i < _data.Levels.Count - 1; i++)
                {
                    var level = _levels[_data.Levels[i]];
                    var nextLevel = _levels[_data.Levels[i + 1]];

                    if (level.IsCompleted && !nextLevel.IsCompleted)
                    {
                        yield return nextLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Also true for an empty list, since All over no values is true.
        /// </summary>
        public bool IsAllLevelsCompleted
        {
            get
            {
                return _levels.Values.All(l => l.IsCompleted);
            }
        }

        /// <summary>
        /// Needs a non-empty list, since Last throws otherwise. A completed last level is returned
        /// as is; otherwise the furthest unlocked level is returned, for example the fourth in
        /// [done, open, done, open].
        /// </summary>
        public Level TopLevel
        {
            get
            {
                var last = _levels[_data.Levels.Last()];
                if (last.IsCompleted)
                {
                    return last;
                }
                else
                {
                    return UnlockedLevels.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Each definition may be listed only once, because Dictionary.Add throws on a duplicate.
        /// The closures capture the level, so each forwarded event names its own level.
        /// </summary>
        public Levels(LevelsData data)
        {
            _data = data;
            _levels = new Dictionary<LevelData, Level>();

            foreach (var levelData in _data.Levels)
            {
                var level = new Level(levelData);
                level.Completed += () =>
                {
                    if (LevelCompleted != null)
                    {
                        LevelCompleted(level);
                    }
                };
                level.Won += () =>
                {
                    if (LevelWon != null)
                    {
                        LevelWon(level);
                    }
                };
                _levels.Add(levelData, level);
            }
        }

        public IEnumerator<Level> GetEnumerator()
        {
            return _data.Levels.Select(ld => _levels[ld]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(Level level)
        {
            return _data.Levels.IndexOf(level.Data);
        }

        public void Insert(int index, Level item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Add(Level item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reference check against the tracked Level objects.
        /// </summary>
        public bool Contains(Level item)
        {
            return _levels.ContainsValue(item);
        }

        public void CopyTo(Level[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(Level item)
        {
            throw new NotSupportedException();
        }

        #region Save

        /// <summary>
        /// Writes one entry per level keyed by its definition's UniqueId, including levels never
        /// won.
        /// </summary>
        public SaveValue Save(SaveDocument document)
        {
            var save = new SaveObject();
            foreach (var kv in _levels)
            {
                save[kv.Key.UniqueId] = kv.Value.Save(document);
            }

            return save;
        }

        /// <summary>
        /// Unknown ids and input that is not a SaveObject are ignored, and levels missing from the
        /// save keep their current state.
        /// </summary>
        public void Load(SaveValue saveValue, SaveDocument document)
        {
            var save = saveValue as SaveObject;
            if (save != null)
            {
                foreach (var item in save)
                {
                    var data = _data.FindLevel(item.Key);
                    Level level;
                    if (data != null && _levels.TryGetValue(data, out level))
                    {
                        level.Load(item.Value, document);
                    }
                }     
            }
        }

        #endregion
    }
}
