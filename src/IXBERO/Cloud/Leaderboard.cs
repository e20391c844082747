/*
 * Holds a ranked slice of a leaderboard: entries in display order, the rank of the first entry,
 * and a maximum size. Every reorder goes through sortLeaderboard, which sorts when given a
 * comparison and then renumbers ranks from _firstRank, so ranks follow list order. UpdateRecord
 * inserts or edits one entry, ShrinkBoardAround cuts the list to a window around one player, and
 * the IStorable members move the three fields to and from a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;

namespace IXBERO.Cloud 
{
    /// <summary>
    /// Object that encapsulates a leaderboard. Including methods that reorder and manipulate the leaderboard,
    /// and a serializable interface.
    /// </summary>
    public class Leaderboard : IStorable
    {

        public List<LeaderboardEntry> Records
        {
            get { return _records; }
        }

        public int Count
        {
            get { return _records.Count; }
        }

        public int FirstRank
        {
            get { return _firstRank; }
        }

        private Comparison<LeaderboardEntry> sort;
        private Entries _records = new Entries();
        private int _firstRank = 1;
        private int _size = 20;

        private const string RecordsKey = "entries";
        private const string FirstRankKey = "firstRank";
        private const string SizeKey = "size";


        public Leaderboard() { }
        public Leaderboard(int size, int startsAt)
        {
            _size = size;
            _firstRank = startsAt;
            _records = new Entries();
        }
        /// <summary>
        /// Records are copied into a new list and ranked in the order given, since no comparison is
        /// passed.
        /// </summary>
        public Leaderboard(int size, int startsAt, List<LeaderboardEntry> records)
        {
            _size = size;
            _firstRank = startsAt;

            _records = new Entries();
            _records.AddRange(records);

            sortLeaderboard(null);
        }

        /// <summary>
        /// Sorts the leaderboard with the given comparison and returns it.
        /// </summary>
        public Leaderboard ReOrder(Comparison<LeaderboardEntry> sort)
        {
            sortLeaderboard(sort);
            return this;
        }

        public int GetRank(LeaderboardEntry entry)
        {
            // Returns FirstRank plus the list index; a missing entry gives FirstRank - 1, for
            // example 0 when ranks start at 1.
            return _records.FindIndex((u) => u.Sagid.Equals(entry.Sagid)) + FirstRank;
        }

        public void UpdateRecord(string sagid, string username, int primaryScore, int secondaryScore, int tertiaryScore, int quaternaryScore, Comparison<LeaderboardEntry> sort)
        {
            LeaderboardEntry entry;
            if (_records.Exists((u) => u.Sagid.Equals(sagid)))
            {
                entry = _records.Find((u) => u.Sagid.Equals(sagid));
                entry.Username = username;

                entry.PrimaryScore = primaryScore;
                entry.SecondaryScore = secondaryScore;
                entry.TertiaryScore = tertiaryScore;
                entry.QuaternaryScore = quaternaryScore;
            }
            else {
                // A new entry starts with rank 0 until sortLeaderboard renumbers it below.
                entry = new LeaderboardEntry(sagid, username, primaryScore, secondaryScore, tertiaryScore, quaternaryScore, 0, false);
                _records.Add(entry);
            }

            sortLeaderboard(sort);

            // Each call adds at most one entry, so removing the last one after sorting keeps the
            // list within _size; with size 20, a 21st entry drops whichever sorts last.
            if (_size < _records.Count)
                _records.RemoveAt(_records.Count - 1);
        }

        public void ShrinkBoardAround(string sagid, int paddingSize, Comparison<LeaderboardEntry> sort)
        {
            sortLeaderboard(sort);
            int position = _records.FindIndex((u) => u.Sagid.Equals(sagid));
            if (position != -1)
            {
                // Keeps paddingSize entries on each side where they exist. With position 10 and
                // padding 3, start is 7 and end is 14, leaving 7 entries and moving _firstRank
                // from 1 to 8; with position 1, start clamps to 0. If the player is missing, the
                // board stays sorted but uncut.
                int start = Math.Min(_records.Count, Math.Max(0, position - paddingSize));
                int end = Math.Min(_records.Count, position + paddingSize + 1);

                List<LeaderboardEntry> newList = _records.GetRange(start, end - start);
                _records = new Entries();
                _records.AddRange(newList);

                _firstRank += start;
            }

        }

        /// <summary>
        /// A null comparison keeps the current order and only rewrites ranks.
        /// </summary>
        private void sortLeaderboard(Comparison<LeaderboardEntry> sort)
        {
            if(sort != null)
                _records.Sort(sort);

            int rank = _firstRank;
            foreach (var record in _records)
            {
                record.SetRank(rank++);
            }
        }

        /// <summary>
        /// List derivative that allows for easy serialization and deserialization into an IDictionary.
        /// </summary>
        private class Entries : StorableList<LeaderboardEntry> { }

        void IStorable.FromStorage(IDictionary<string, object> dict)
        {
            if (dict.ContainsKey(RecordsKey))
                _records = (Entries)dict[RecordsKey];
            else
                _records = new Entries();

            if (dict.ContainsKey(FirstRankKey))
                _firstRank = (int)dict[FirstRankKey];

            if (dict.ContainsKey(SizeKey))
                _size = (int)dict[SizeKey];
        }

        IDictionary<string, object> IStorable.ToStorage()
        {
            return new Dictionary<string, object>
            {
                [RecordsKey] = _records,
                [FirstRankKey] = _firstRank,
                [SizeKey] = _size
            };
        }
    }
}
