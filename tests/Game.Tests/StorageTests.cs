/*
 * Checks the storage layer and the helpers built on it. Values go into the dictionaries of a
 * lifecycle's storage and are saved, then read back after a Restart or ForgetStorage, which the
 * assertions treat as a reload from the JSON files under DataPath. The test subclasses show what a
 * caller supplies: a storage key and lifecycle for states and singletons, and a key list for
 * settings. The last tests cover the path, dictionary, parsing, queue and list helpers and
 * sprite-based child placement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine.Models;
using IXBERO.Core;
using IXBERO.Promo;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StorageTests : GameTest
    {
        /// <summary>
        /// The alias lets data saved under the type name Old.Points load as this class; the
        /// lifecycle test checks this by writing that name into a file.
        /// </summary>
        [StorableAlias("Old.Points")]
        private class Points : StorableDictionary<int>
        {
        }

        [Fact]
        public void ValuesAndStorablesSurviveASaveWithTheirTypes()
        {
            Start();
            // Each value below must come back as the same CLR type, not a widened one, so that the
            // casts after the restart hold; the date must also keep its UTC kind.
            Dictionary<string, object> dict = Storage.Get(StorageLifecycle.Player).GetDictionary("values");
            var when = new DateTime(2025, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            dict["int"] = 1;
            dict["long"] = 2L;
            dict["float"] = 0.1f;
            dict["double"] = 0.1;
            dict["decimal"] = 1.25m;
            dict["bool"] = true;
            dict["null"] = null;
            dict["date"] = when;
            dict["list"] = new List<object> { "a", 3 };
            dict["map"] = new Dictionary<string, object> { { "x", 4L } };
            dict["storable"] = new Points { { "a", 7 } };
            dict["storableList"] = new StorableList<long> { 5L, 6L };

            Restart();

            dict = Storage.Get(StorageLifecycle.Player).GetDictionary("values");
            // Repeated GetDictionary calls return the same instance, so writes through any
            // reference reach the saved data.
            Assert.Same(dict, Storage.Get(StorageLifecycle.Player).GetDictionary("values"));
            Assert.Equal(1, (int)dict["int"]);
            Assert.Equal(2L, (long)dict["long"]);
            Assert.Equal(0.1f, (float)dict["float"]);
            Assert.Equal(0.1, (double)dict["double"]);
            Assert.Equal(1.25m, (decimal)dict["decimal"]);
            Assert.True((bool)dict["bool"]);
            Assert.Null(dict["null"]);
            Assert.Equal(when, (DateTime)dict["date"]);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)dict["date"]).Kind);
            Assert.Equal(new List<object> { "a", 3 }, dict["list"]);
            Assert.Equal(4L, ((Dictionary<string, object>)dict["map"])["x"]);
            Assert.Equal(7, ((Points)dict["storable"])["a"]);
            Assert.Equal(new List<long> { 5L, 6L }, (StorableList<long>)dict["storableList"]);
        }

        [Fact]
        public void LifecyclesAreKeptApartAndAliasesFindRenamedTypes()
        {
            // Game and Forever save to separate files, and the Player lifecycle never sees their
            // key.
            Storage.Get(StorageLifecycle.Game).Root["k"] = "game";
            Storage.Get(StorageLifecycle.Forever).Root["k"] = "forever";
            Storage.Get(StorageLifecycle.Game).Save();
            Storage.Get(StorageLifecycle.Forever).Save();
            string file = Path.Combine(DataPath, "StorageGame.json");
            // Splices an entry keyed p into the saved Game JSON, tagged with the alias Old.Points
            // rather than the class name. Replace acts on every closing brace in the text, so this
            // expects the saved file to hold just one.
            File.WriteAllText(file, File.ReadAllText(file).Replace("}", ",\"p\":{\"storable\":{\"a\":{\"int\":3}},\"type\":\"Old.Points\"}}"));
            ForgetStorage();

            Assert.Equal("game", Storage.Get(StorageLifecycle.Game).Root["k"]);
            Assert.Equal("forever", Storage.Get(StorageLifecycle.Forever).Root["k"]);
            Assert.False(Storage.Get(StorageLifecycle.Player).Root.ContainsKey("k"));
            // The spliced entry loads as a Points holding 3, so the alias is honoured.
            Assert.Equal(3, ((Points)Storage.Get(StorageLifecycle.Game).Root["p"])["a"]);
        }

        [Fact]
        public void AnUnreadableFileStartsEmptyAndIsReported()
        {
            Directory.CreateDirectory(DataPath);
            // Text that is not valid JSON gives an empty root and exactly one reported error, not
            // an exception.
            File.WriteAllText(Path.Combine(DataPath, "StorageGame.json"), "{broken");
            Assert.Empty(Storage.Get(StorageLifecycle.Game).Root);
            Assert.Single(Errors);
        }

        /// <summary>
        /// A daily state kept in Game storage under Wallet. A new state seeds cash with 10, and the
        /// field marked Persistent is saved along with the values.
        /// </summary>
        private class Wallet : DailyAbstractState<Wallet>
        {
            [Persistent]
            private int visits;

            public int Visits
            {
                get { return visits; }
                set { visits = value; }
            }

            protected override void OnNewGameState()
            {
                SetValue("cash", 10);
            }

            protected override string GetStorageKey()
            {
                return "Wallet";
            }

            protected override StorageLifecycle GetLifecycle()
            {
                return StorageLifecycle.Game;
            }
        }

        [Fact]
        public void AbstractStateKeepsValuesFieldsAndReportsChanges()
        {
            var changes = new List<string>();
            // Nothing is stored yet, so the new component starts from the seeded cash of 10.
            Wallet wallet = new GameObject("wallet").AddComponent<Wallet>();
            wallet.ValueChangedEvent += (key, oldValue, newValue) => changes.Add(key + ":" + oldValue + ">" + newValue);
            Assert.Equal(10, wallet.GetValue("cash"));
            Assert.Equal(10, wallet.GetValue<int>("cash", 0));
            // Typed reads fall back to the default when the stored type differs: cash is an int,
            // so asking for a long gives 0, not 10.
            Assert.Equal(0L, wallet.GetValue<long>("cash", 0L));
            Assert.Equal("none", wallet.GetValue("missing", "none"));
            // Setting an unchanged value, or null on a missing key, fires nothing; only the change
            // to 25 is reported.
            wallet.SetValue("cash", 10);
            wallet.SetValue("cash", 25);
            wallet.SetValue("gone", null);
            Assert.Equal(new[] { "cash:10>25" }, changes);
            // The start-of-day value keeps the 10 from before the change, and a key without one
            // gives null.
            Assert.Equal(10, wallet.GetStartOfDayValue("cash"));
            Assert.Null(wallet.GetStartOfDayValue("other"));
            wallet.Visits = 3;
            Storage.Get(StorageLifecycle.Game).Save();

            // Destroying the component and forgetting storage make the new component load from the
            // saved file, where cash 25, visits 3 and the start-of-day 10 survive.
            UnityEngine.Object.DestroyImmediate(wallet.gameObject);
            ForgetStorage();
            wallet = new GameObject("wallet").AddComponent<Wallet>();

            Assert.Equal(25, wallet.GetValue("cash"));
            Assert.Equal(3, wallet.Visits);
            Assert.Equal(10, wallet.GetStartOfDayValue("cash"));
        }

        [Fact]
        public void StartOfDayValuesFromAnotherDayAreDropped()
        {
            Wallet wallet = new GameObject("wallet").AddComponent<Wallet>();
            wallet.SetValue("cash", 30);
            // Backdating the stored day marks the snapshot as yesterday's. It is dropped and the
            // current 30 becomes the new start-of-day value, which the later change to 40 leaves
            // at 30.
            Storage.Get(StorageLifecycle.Game).GetDictionary("WalletStartOfDay")["day"] = DateTime.Now.Date.AddDays(-1).Ticks;
            Assert.Equal(30, wallet.GetStartOfDayValue("cash"));
            wallet.SetValue("cash", 40);
            Assert.Equal(30, wallet.GetStartOfDayValue("cash"));
        }

        [Fact]
        public void ASecondSingletonIsNotAccepted()
        {
            Wallet first = new GameObject("a").AddComponent<Wallet>();
            Wallet second = new GameObject("b").AddComponent<Wallet>();
            // One frame lets the second component's singleton check run. It is destroyed, which
            // Unity's overloaded equality shows as == null.
            EngineLoop.RunFrame();
            Assert.Same(first, Wallet.Instance);
            Assert.True(second == null);
            // Unity defers Destroy to the end of the frame, so another frame is run before
            // availability is checked.
            UnityEngine.Object.Destroy(first);
            EngineLoop.RunFrame();
            Assert.False(Wallet.IsAvailable);
            Assert.Null(Wallet.InstanceIfAvailable);
        }

        private class Counter : StatefulSingleton<Counter>
        {
            protected override void OnNewGameState()
            {
                SetValue("count", 1);
            }

            protected override string GetStorageKey()
            {
                return "Counter";
            }

            protected override StorageLifecycle GetLifecycle()
            {
                return StorageLifecycle.Player;
            }
        }

        [Fact]
        public void StatefulSingletonAndIslandStateKeepTheirValues()
        {
            // The first Instance access yields a singleton already seeded by OnNewGameState, with
            // no Start needed.
            Assert.Equal(1, Counter.Instance.GetValue("count"));
            int fired = 0;
            Counter.Instance.ValueChangedEvent += (k, o, n) => fired++;
            Counter.Instance.SetValue("count", 2);
            Assert.Equal(1, fired);
            // Persistent is the very dictionary stored under the Counter key's dictionary entry,
            // so edits need no copy back before a save.
            Assert.Same(Counter.Instance.Persistent, ((Dictionary<string, object>)((Dictionary<string, object>)Storage.Get(StorageLifecycle.Player).Root["Counter"])["dictionary"]));

            var island = new GameObject("island").AddComponent<IslandState>();
            island.StorageKey = "Island";
            var seen = new List<string>();
            island.ValueChanged += (k, o, n) => seen.Add(k);
            island.SetValue("people", 5);
            // An unchanged value fires nothing, so only one people event is seen.
            island.SetValue("people", 5);
            Assert.Equal(new[] { "people" }, seen);
            Assert.Equal(5, island.GetValue("people", 0));
            // The stored value is an int, so a read with a string default returns the default.
            Assert.Equal("x", island.GetValue("people", "x"));
            // The island keeps its values in the Game storage dictionary named by StorageKey.
            Assert.Equal(5, Storage.Get(StorageLifecycle.Game).GetDictionary("Island")["people"]);
            Assert.Same(island, IslandState.ParentOf(island.transform));
        }

        private class GameSettings : SettingsObject<GameSettings>
        {
            /// <summary>
            /// build is read from the asset below even though it is not in this list.
            /// </summary>
            public override List<string> GetKeys()
            {
                return new List<string> { "gameId" };
            }
        }

        [Fact]
        public void SettingsComeFromTheAssetForThePlatformOrDefault()
        {
            // With no asset to read, the given default is returned.
            Assert.Equal("none", GameSettings.Instance.GetSetting("gameId", "none"));

            string folder = Path.Combine(DataPath, "res");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "GameSettings.asset"),
                "{\"platformDependent\":{\"settings\":[{\"key\":\"gameId\",\"platform\":\"Default\",\"value\":\"all\"},"
                + "{\"key\":\"gameId\",\"platform\":\"Android\",\"value\":\"droid\"},{\"key\":\"build\",\"platform\":\"Default\",\"value\":\"7\"}]}}");
            // Points the settings lookup at the folder holding the asset. The finally block clears
            // it so that later tests get the defaults again.
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", folder);
            try
            {
                // The Android entry wins over Default for gameId, so the platform here is Android.
                Assert.Equal("droid", GameSettings.Instance.GetSetting("gameId"));
                Assert.Equal("7", GameSettings.Instance.GetSetting("build"));
                Assert.Equal("d", GameSettings.Instance.GetSetting("other", "d"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", null);
            }
        }

        [Fact]
        public void LibraryHelpersDoWhatTheirCallersNeed()
        {
            // Combine drops a leading slash on the second part and turns backslashes into slashes.
            Assert.Equal("data/a.txt", PathHandler.Combine("data", "/a.txt"));
            Assert.Equal("a/b/c", PathHandler.Combine("a\\b", "c"));

            var dict = new Dictionary<string, object> { { "i", "7" }, { "f", 2.5 }, { "n", null }, { "t", "3.5" } };
            // GetInt parses numeric strings and converts doubles (2.5 gives 2). It returns 0 for a
            // null value rather than the default, and the default for text that is not an integer
            // or for a missing key.
            Assert.Equal(7, dict.GetInt("i", 0));
            Assert.Equal(2, dict.GetInt("f", 0));
            Assert.Equal(0, dict.GetInt("n", 9));
            Assert.Equal(9, dict.GetInt("t", 9));
            Assert.Equal(9, dict.GetInt("missing", 9));
            Assert.Equal("2.5", dict.GetString("f", ""));
            dict.RemoveAll(p => p.Value == null);
            Assert.False(dict.ContainsKey("n"));

            // Parsing trims around =, skips lines without one, splits at the first =, and lets the
            // later a override the earlier, which leaves two keys.
            Dictionary<string, string> props = Parser.ParsePropertyFileFormat("a = 1\r\nno line\nb=x=y\na=2");
            Assert.Equal("2", props["a"]);
            Assert.Equal("x=y", props["b"]);
            Assert.Equal(2, props.Count);

            Assert.Equal(new[] { 1, 2 }, JsonHelper.getJsonArray<int>("[1,2]"));

            // The queue dequeues the smallest first under the given comparer, and a Dequeue on the
            // empty queue throws a plain Exception.
            var queue = new PriorityQueue<int>(Comparer<int>.Default);
            queue.Enqueue(5);
            queue.Enqueue(1);
            queue.Enqueue(3);
            Assert.Equal(1, queue.Dequeue());
            Assert.Equal(3, queue.Dequeue());
            queue.Dequeue();
            Assert.Throws<Exception>(() => queue.Dequeue());

            var list = new ObservableList<string>();
            var changed = new List<int>();
            int updated = 0;
            list.Changed += changed.Add;
            list.Updated += () => updated++;
            // After Add, Insert, Remove and an index set the list holds only c; Updated is raised
            // three times and Changed once, with index 0.
            list.Add("a");
            list.Insert(0, "b");
            list.Remove("a");
            list[0] = "c";
            Assert.Equal(new[] { "c" }, list);
            Assert.Equal(3, updated);
            Assert.Equal(new[] { 0 }, changed);
        }

        [Fact]
        public void AttachedChildrenSitByTheParentsSprite()
        {
            var parent = new GameObject("parent");
            parent.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(64, 32), new Rect(0, 0, 64, 32), Vector2.zero);
            var child = new GameObject("child");
            // The child is reparented under parent. With the 64 by 32 sprite, TopLeft puts it at
            // (-32, 32) and the default alignment puts it at the origin, both at z -0.0001.
            parent.AttachChildTransform(child, SpriteAlignment.TopLeft);
            Assert.Same(parent.transform, child.transform.parent);
            Assert.Equal(new Vector3(-32f, 32f, -0.0001f), child.transform.localPosition);
            parent.AttachChildTransform(child);
            Assert.Equal(new Vector3(0, 0, -0.0001f), child.transform.localPosition);
        }
    }
}
