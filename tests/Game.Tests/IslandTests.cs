/*
 * Checks the island grid and what stands on it: loading tiles from storage; building, moving and
 * removing tiles with their saved entries; road shapes and bridges; building timers and the
 * demolish queue; happiness; vehicles; tile icons; and scenery. Saved grid data is a "Grid"
 * dictionary from "u,v" to a prefab name, where a leading "!" marks a mirrored tile, plus a
 * "Grid_Tile(u,v)" dictionary per tile holding its state, level or happiness. Tests either seed
 * those dictionaries before starting or start through Begin and build by prefab name. Pass jumps
 * the game clock and runs one frame so timers see the jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix;
using PCIS;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The island of a new game (Resources/Island/StartingIsland.txt, 20x20): a road along v=5
    /// from u=3 to 13 under a walkway bridge at (6,5) and over a canal bridge at (10,5), a house
    /// at (5,4), a shop at (9,4), a park at (13,4), an activatable school at (8,8), scenery. Land
    /// at u 11..17, v 9..17 is free but for a tree at (15,15).
    /// </summary>
    public class IslandTests : GameTest
    {
        private readonly List<string> warnings = new List<string>();

        public IslandTests()
        {
            // A second log handler next to the base one; it is removed in Dispose before the base
            // cleanup runs.
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Warning)
            {
                warnings.Add(text);
            }
        }

        /// <summary>
        /// Counts OnGridDeserialized, which reaches it as a Unity message on the island's object;
        /// one call per load is expected.
        /// </summary>
        private class GridListener : MonoBehaviour
        {
            public int calls;

            private void OnGridDeserialized()
            {
                calls++;
            }
        }

        private static IsometricGrid Grid { get { return IsometricIsland.Current.grid; } }
        private static Destroyer Destroyer { get { return IsometricIsland.Current.destroyer; } }
        private static Dictionary<string, object> Stored(string key) { return Storage.Get(StorageLifecycle.Game).GetDictionary(key); }
        /// <summary>
        /// Grid[u, v].Tile is whichever tile covers that cell, so any covered cell of a larger tile
        /// reaches it: At(11, 11) finds the house whose index is (12, 12).
        /// </summary>
        private static T At<T>(int u, int v) { return Grid[u, v].Tile.GetComponent<T>(); }
        private static string Sprite(int u, int v) { return At<SpriteRenderer>(u, v).sprite.name; }

        /// <summary>The island loads on the first frame; its buildings first update on the second.</summary>
        private static void Begin()
        {
            Start();
            EngineLoop.RunFrames(2);
        }

        private static bool Build(string prefab, int u, int v, bool mirrored = false)
        {
            GameObject original = SingletonMonobehaviour<GameObjectManager>.Instance.GetPrefabWithName(prefab);
            return IsometricIsland.Current.builder.BuildAt(original, new GridIndex(u, v), mirrored, true);
        }

        private static void Pass(double seconds)
        {
            // The jump moves the game clock without waiting; the frame after it lets timers and
            // buildings act on the new time.
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(seconds));
            EngineLoop.RunFrame();
        }

        [Fact]
        public void ASavedIslandIsRebuiltWithEachTilesData()
        {
            // The key is "u,v" and the value a prefab name; the leading "!" on the shop makes it
            // mirrored, as (15, 11) shows below.
            Stored("Grid")["12,12"] = "house";
            Stored("Grid")["15,12"] = "!shop";
            Stored("Grid_Tile(12,12)")["state"] = "Normal";
            Stored("Grid_Tile(12,12)")["level"] = 2;
            Start();
            int events = 0;
            Grid.GridDeserializedEvent += sender => events++;
            GridListener listener = IsometricIsland.Current.gameObject.AddComponent<GridListener>();
            // The load happens on this frame, after the event handler and the listener are
            // attached.
            EngineLoop.RunFrame();

            // Only the two seeded tiles appear: with a Grid record present, the starting island is
            // not loaded.
            Assert.Equal(2, Grid.Tiles.Count);
            // The house at (12, 12) covers (11..12, 11..12), so (11, 11) reaches it with the saved
            // level 2.
            Assert.Equal(2, At<UpgradableBuilding>(11, 11).CurrentLevel);
            Assert.Equal(BuildingState.Normal, At<Building>(12, 12).state);
            Assert.True(At<GridTile>(15, 11).Mirrored);
            // The mirrored 2x1 shop at (15, 12) covers (15, 11) and (15, 12), so (14, 12) stays
            // empty.
            Assert.Null(Grid[14, 12].Tile);
            // The C# event and the Unity message each fire once per load.
            Assert.Equal(1, events);
            Assert.Equal(1, listener.calls);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BadGridEntriesAreReportedAndSkipped()
        {
            // Five entries, each with its own problem: an index below 0, an unknown prefab,
            // "swamp", a canal whose ground type is reported, and a house at u = 21, past the
            // 20-cell edge.
            Stored("Grid")["-1,3"] = "park";
            Stored("Grid")["12,12"] = "castle";
            Stored("Grid")["13,12"] = "swamp";
            Stored("Grid")["14,12"] = "canal";
            Stored("Grid")["21,3"] = "house";
            Begin();

            // All five are skipped, and because a Grid record exists the starting island is not
            // loaded either.
            Assert.Empty(Grid.Tiles);
            Assert.Contains("Grid entry -1,3 => park has invalid index.", warnings);
            Assert.Contains("GameObjectManager does not have prefab with name castle.", warnings);
            Assert.DoesNotContain(warnings, w => w.Contains("swamp"));
            Assert.Contains(warnings, w => w.Contains("ground (14,12) is of type 3"));
            Assert.Contains(warnings, w => w.Contains("does not fit on the grid"));
        }

        [Fact]
        public void BuildingMovingAndRemovingSaveTheGridAndTheTileData()
        {
            Begin();
            // Once the starting island has loaded, Grid holds its 22 entries.
            Assert.Equal(22, Stored("Grid").Count);
            Assert.True(Build("park", 16, 16, true));
            // Built mirrored, so the entry carries the "!" prefix.
            Assert.Equal("!park", Stored("Grid")["16,16"]);

            Assert.True(Build("house", 13, 13));
            Storage.Get(StorageLifecycle.Game).Save();
            Assert.Equal("house", Stored("Grid")["13,13"]);
            // A newly built house is saved in the Constructing state.
            Assert.Equal("Constructing", Stored("Grid_Tile(13,13)")["state"]);

            GridTile house = Grid[13, 13].Tile;
            // The index is set first and the old one is passed in; MoveTileFrom then clears the
            // old cells and keys, writes the new ones, and moves the Grid_Tile data along with the
            // tile.
            house.Index = new GridIndex(16, 13);
            Grid.MoveTileFrom(house, new GridIndex(13, 13), true);
            Assert.False(Stored("Grid").ContainsKey("13,13"));
            Assert.Equal("house", Stored("Grid")["16,13"]);
            Assert.False(Storage.Get(StorageLifecycle.Game).Root.ContainsKey("Grid_Tile(13,13)"));
            Assert.Equal("Constructing", Stored("Grid_Tile(16,13)")["state"]);

            // Removal deletes both the Grid entry and the tile's data.
            Grid.RemoveAtIndex(house.Index, house.CurrentSize, true);
            Assert.False(Stored("Grid").ContainsKey("16,13"));
            Assert.False(Storage.Get(StorageLifecycle.Game).Root.ContainsKey("Grid_Tile(16,13)"));
        }

        [Fact]
        public void AnImportSavesOnlyWhenItFinishes()
        {
            Begin();
            // While an import runs, built tiles are not written to Grid; FinishImport writes them.
            Grid.StartImport();
            Build("park", 12, 12);
            Assert.False(Stored("Grid").ContainsKey("12,12"));
            Grid.FinishImport();
            Assert.Equal("park", Stored("Grid")["12,12"]);
        }

        [Fact]
        public void TilesThatAreNoPrefabsAreNotSaved()
        {
            Begin();
            GridTile tile = Grid[12, 5].Tile;
            // The tile's name no longer matches a prefab, so removing it leaves the stored road
            // entry at (12, 5) unchanged.
            tile.name = "renamed";
            Grid.RemoveAtIndex(tile.Index, tile.CurrentSize, true);
            Assert.Equal("road", Stored("Grid")["12,5"]);
        }

        // A mirrored 2x1 shop covers u 12 and v 11..12; moving and neighbours follow that.
        [Fact]
        public void AMirroredTileMovesAndFindsNeighboursByItsCurrentFootprint()
        {
            Begin();
            Build("shop", 12, 12, true);
            // The park at (15, 11) will border the moved shop and be its only neighbour.
            Build("park", 15, 11);
            GridTile shop = Grid[12, 12].Tile;
            shop.Index = new GridIndex(14, 12);
            // Moved to (14, 12), the mirrored shop covers (14, 11) and (14, 12), which touch the
            // park at (15, 11).
            Grid.MoveTileFrom(shop, new GridIndex(12, 12), true);

            Assert.Null(Grid[12, 11].Tile);
            Assert.Null(Grid[12, 12].Tile);
            Assert.Null(Grid[13, 12].Tile);
            Assert.Same(shop, Grid[14, 11].Tile);
            Assert.Same(shop, Grid[14, 12].Tile);
            Assert.Equal(new[] { "park" }, Grid.GetNeighbourTiles(shop).Select(t => t.name));
            Assert.DoesNotContain(warnings, w => w.Contains("notMatchCount"));

            // A move whose footprint reaches past the grid's edge leaves the tile where it was.
            shop.Index = new GridIndex(14, 0);
            // Mirrored at (14, 0), the footprint would take v = −1, outside the grid, so the move
            // is refused and the index, the cells and the stored entry stay at (14, 12).
            Grid.MoveTileFrom(shop, new GridIndex(14, 12), true);
            Assert.Equal(new GridIndex(14, 12), shop.Index);
            Assert.Same(shop, Grid[14, 11].Tile);
            Assert.Same(shop, Grid[14, 12].Tile);
            Assert.Equal("!shop", Stored("Grid")["14,12"]);
        }

        [Fact]
        public void CoordinatesAndQueries()
        {
            Begin();
            // A point in the middle of cell (3, 4) converts to (−0.5, −2) and back into the same
            // cell.
            Vector2 middle = Grid.GetPositionForGridPoint(new GridPoint(3.5f, 4.5f));
            Assert.Equal(new Vector2(-0.5f, -2f), middle);
            Assert.Equal(new GridIndex(3, 4), Grid.ConvertIslandCoordinateToGridIndex(middle));
            // Positions outside the grid, such as u = 20.5 beyond the last index 19, convert to an
            // invalid index.
            Assert.True(Grid.ConvertIslandCoordinateToGridIndex(new Vector2(0f, 1f)).isInvalid);
            Assert.True(Grid.ConvertIslandCoordinateToGridIndex(Grid.GetPositionForGridPoint(new GridPoint(20.5f, 1f))).isInvalid);
            Assert.Equal(-1.5f, Grid.GetZForGridPoint(new GridPoint(10f, 10f)));

            GridTile house = Grid.FindTileAt(new GridIndex(5, 4), new GridSize(2, 2));
            Assert.Equal("house", house.name);
            Assert.Equal(new Vector2(0.5f, -2.75f), (Vector2)house.transform.localPosition);
            Assert.Equal(29, house.GetComponent<SpriteRenderer>().sortingOrder);
            house.bottomRenderer = new GameObject("bottom").AddComponent<SpriteRenderer>();
            house.UpdateTransform();
            // The bottom renderer is drawn one step behind the tile's own renderer: 29 gives 28.
            Assert.Equal(28, house.bottomRenderer.sortingOrder);
            // The free land at (17, 17) holds no tile, so the search returns null.
            Assert.Null(Grid.FindTileAt(new GridIndex(17, 17), new GridSize(2, 2)));
            // The road at (4, 5) borders the roads at (3, 5) and (5, 5) and the house, which
            // covers (4, 4).
            Assert.Equal(new[] { "road", "road", "house" }, Grid.GetNeighbourTiles(Grid[4, 5].Tile).Select(t => t.name));

            // Valid indices run from 0 to 19 on both axes.
            Assert.True(Grid.IsWithinBounds(new GridIndex(19, 19)));
            Assert.False(Grid.IsWithinBounds(new GridIndex(20, 0)));
            Assert.False(Grid.IsWithinBounds(-1, 0));
        }

        [Fact]
        public void RoadsShowTheirShapeAndBridgesWhereTypesCross()
        {
            Begin();
            // A sprite's suffix follows the tile's surroundings, and a crossing tile takes its own
            // sprite family, such as walkwayOverRoad or roadOverWater.
            Assert.Equal("road2", Sprite(3, 5));
            Assert.Equal("walkwayOverRoad5", Sprite(6, 5));
            Assert.Equal("roadOverWater10", Sprite(10, 5));
            Assert.Equal("canal4", Sprite(10, 4));

            Build("road", 14, 14);
            Build("road", 14, 13);
            // With only (14, 13) beside it, (14, 14) shows road1; with roads on all four sides it
            // shows road15; once (14, 13) is gone it shows road14.
            Assert.Equal("road1", Sprite(14, 14));
            Build("road", 15, 14);
            Build("road", 14, 15);
            Build("road", 13, 14);
            Assert.Equal("road15", Sprite(14, 14));
            // (15, 14) has one road neighbour, at (14, 14), and shows road8.
            Assert.Equal("road8", Sprite(15, 14));

            Assert.True(Destroyer.Demolish(Grid[14, 13].Tile));
            Assert.Equal("road14", Sprite(14, 14));

            GridTile replaced = Grid[13, 14].Tile;
            // A walkway built on a road replaces it with a walkwayOverRoad tile; (14, 14) keeps
            // road14, so the bridge still counts as its road neighbour.
            Assert.True(Build("walkway", 13, 14));
            Assert.Equal("walkwayOverRoad", Grid[13, 14].Tile.name);
            Assert.Equal("walkwayOverRoad0", Sprite(13, 14));
            Assert.Equal("road14", Sprite(14, 14));
            // (15, 14) already holds a road, so building another there fails.
            Assert.False(Build("road", 15, 14));
            EngineLoop.RunFrame();
            // The replaced tile is destroyed by the end of the frame, and Unity's overloaded ==
            // reports a destroyed object as null.
            Assert.True(replaced == null);
        }

        [Fact]
        public void ARoadsForegroundFollowsItsShape()
        {
            Begin();
            Build("road", 14, 14);
            Road road = At<Road>(14, 14);
            // Only entry 1 is set, the shape the road takes while (14, 13) is its only neighbour;
            // every other entry is null.
            road.foreground = new Sprite[16];
            road.foreground[1] = new Sprite { name = "fence" };
            Build("road", 14, 13);
            SpriteRenderer front = road.transform.Cast<Transform>().Single().GetComponent<SpriteRenderer>();
            Assert.Equal("fence", front.sprite.name);
            Assert.True(Destroyer.Demolish(Grid[14, 13].Tile));
            // Without (14, 13), the shape's entry is null and the foreground child's sprite is
            // cleared.
            Assert.Null(front.sprite);
        }

        [Fact]
        public void ABridgeLetsEachLayerPassOnlyAlongItsOwnWay()
        {
            Begin();
            Road walkBridge = At<Road>(6, 5);
            // SE and NW run along u, NE and SW along v. The road runs along u and the walkway
            // along v, so each layer passes only its own way; the canal at u = 10 likewise passes
            // SW but not SE.
            Assert.True(walkBridge.IsAccessableFrom(Direction.SE, RoadType.Road));
            Assert.False(walkBridge.IsAccessableFrom(Direction.NE, RoadType.Road));
            Assert.True(walkBridge.IsAccessableFrom(Direction.NE, RoadType.Walkway));
            Assert.False(walkBridge.IsAccessableFrom(Direction.NW, RoadType.Walkway));
            Road waterBridge = At<Road>(10, 5);
            Assert.True(waterBridge.IsAccessableFrom(Direction.SW, RoadType.Canal));
            Assert.False(waterBridge.IsAccessableFrom(Direction.SE, RoadType.Canal));
            Assert.True(At<Road>(3, 5).IsAccessableFrom(Direction.NE, RoadType.Canal));
        }

        [Fact]
        public void BuildingsConstructUpgradeAndDemolishOnTheGameClock()
        {
            Begin();
            Build("house", 12, 12);
            UpgradableBuilding house = At<UpgradableBuilding>(12, 12);
            double completed = 0;
            house.ConstructionCompletedEvent += time => completed = time;
            // The new house is the only entry in the build list, due to finish about 60 s from
            // now.
            CIGBuilderManager.BuildInfo info = CIGBuilderManager.Instance.BuildList.Single();
            Assert.Same(house, info.building);
            Assert.InRange(info.finishTime - Timing.time, 59, 60);

            // 61 s passes the finish time: construction completes, the entry leaves the list, and
            // the event reports the finish time.
            Pass(61);
            Assert.Equal(BuildingState.Normal, house.state);
            Assert.Equal(info.finishTime, completed, 1);
            Assert.Empty(CIGBuilderManager.Instance.BuildList);

            Assert.True(house.StartUpgrade());
            Assert.Single(CIGBuilderManager.Instance.BuildList);
            // 121 s is enough to finish the upgrade, taking the house to level 1.
            Pass(121);
            Assert.Equal(1, house.CurrentLevel);
            Assert.False(house.IsUpgrading);

            ActivatableBuilding school = At<ActivatableBuilding>(8, 8);
            Assert.False(school.Activated);
            // Activating the school takes it to level 1, while the house cannot be activated.
            Assert.True(school.Activate());
            Assert.True(school.Activated);
            Assert.Equal(1, school.CurrentLevel);
            Assert.False(((ActivatableBuilding)house).Activate());

            Assert.True(Destroyer.Demolish(house.tile));
            Assert.True(Destroyer.Demolish(Grid[9, 4].Tile));
            Building shop = At<Building>(9, 4);
            // Only one building demolishes at a time, so the shop waits behind the house: its 60 s
            // is its own 30 s plus the house's remaining 30 s. Cancelling the house starts the
            // shop, leaving 30 s.
            Assert.Equal(BuildingState.Demolishing, house.state);
            Assert.Equal(BuildingState.WaitingForDemolishing, shop.state);
            Assert.Equal(60, Destroyer.GetTimeTillDestroyed(shop), 0);
            Assert.True(Destroyer.Cancel(house));
            Assert.Equal(BuildingState.Normal, house.state);
            Assert.Equal(BuildingState.Demolishing, shop.state);
            Assert.Equal(30, Destroyer.GetTimeTillDestroyed(shop), 0);

            // 31 s passes the shop's 30 s, so it is destroyed and its Grid entry removed.
            Pass(31);
            Assert.Null(Grid[9, 4].Tile);
            Assert.True(shop == null);
            Assert.False(Stored("Grid").ContainsKey("9,4"));

            Assert.True(Destroyer.Demolish(house.tile));
            Assert.True(Destroyer.Demolish(school.tile));
            // FinishNow ends the house's demolition at once, and the next frame destroys it.
            house.FinishNow();
            EngineLoop.RunFrame();
            Assert.True(house == null);
            Assert.Equal(60, Destroyer.GetTimeTillDestroyed(school), 0);
        }

        [Fact]
        public void StepsStartOnlyFromTheRightState()
        {
            Begin();
            Build("house", 12, 12);
            UpgradableBuilding house = At<UpgradableBuilding>(12, 12);
            // A house still under construction can't be upgraded, demolished or cancelled.
            Assert.False(house.StartUpgrade());
            Assert.False(Destroyer.Demolish(house.tile));
            Assert.False(Destroyer.Cancel(house));

            UpgradableBuilding park = At<UpgradableBuilding>(13, 4);
            Assert.False(park.StartUpgrade());
            UpgradableBuilding school = At<UpgradableBuilding>(8, 8);
            // The school can't upgrade until it is activated, can't start a second upgrade while
            // one runs, and can't be demolished while upgrading.
            Assert.False(school.StartUpgrade());
            Assert.True(((ActivatableBuilding)school).Activate());
            Assert.True(school.StartUpgrade());
            Assert.False(school.StartUpgrade());
            Assert.False(Destroyer.Demolish(school.tile));

            // A tree is Normal as soon as it is built, with no construction.
            Assert.True(Build("tree", 12, 16));
            Assert.Equal(BuildingState.Normal, At<Building>(12, 16).state);
        }

        [Fact]
        public void StateTimersAndTheDemolishQueueSurviveARestart()
        {
            Begin();
            Build("house", 12, 12);
            At<UpgradableBuilding>(5, 4).StartUpgrade();
            Destroyer.Demolish(Grid[13, 4].Tile);
            Destroyer.Demolish(Grid[15, 15].Tile);
            // The time left is read before the restart so the reloaded timer can be compared with
            // it.
            double left = At<Building>(12, 12).ConstructionTimeLeft;

            Restart();
            EngineLoop.RunFrame();
            Assert.Equal(BuildingState.Constructing, At<Building>(12, 12).state);
            // The reloaded timer lies within 5 s below the saved value, so it counts on from where
            // it was.
            Assert.InRange(At<Building>(12, 12).ConstructionTimeLeft, left - 5, left);
            Assert.True(At<UpgradableBuilding>(5, 4).IsUpgrading);
            Assert.Equal(BuildingState.Demolishing, At<Building>(13, 4).state);
            // The demolish queue keeps its order: the park at (13, 4) is still demolishing and the
            // tree at (15, 15) is still waiting.
            Assert.Equal(BuildingState.WaitingForDemolishing, At<Building>(15, 15).state);

            // After 11 s the park is gone and the tree starts demolishing; 20 s more finish it.
            Pass(11);
            Assert.Null(Grid[13, 4].Tile);
            Assert.Equal(BuildingState.Demolishing, At<Building>(15, 15).state);
            Pass(20);
            Assert.Null(Grid[15, 15].Tile);
        }

        [Fact]
        public void HappinessFollowsCompletionUpgradesAndDemolish()
        {
            Begin();
            // The park gives 5; the school gives nothing until it is activated.
            Assert.Equal(5, At<HappinessBuilding>(13, 4).Happiness);
            HappinessBuilding school = At<HappinessBuilding>(8, 8);
            Assert.Equal(0, school.Happiness);

            school.GetComponent<ActivatableBuilding>().Activate();
            // Activation gives 40, and the finished upgrade raises it to 50.
            Assert.Equal(40, school.Happiness);
            school.StartUpgrade();
            Pass(601);
            Assert.Equal(50, school.Happiness);

            // Demolishing removes the happiness and cancelling restores it; this holds across a
            // restart with the demolition still pending.
            Destroyer.Demolish(school.tile);
            Assert.Equal(0, school.Happiness);
            Destroyer.Cancel(school);
            Assert.Equal(50, school.Happiness);
            Destroyer.Demolish(school.tile);

            Restart();
            EngineLoop.RunFrame();
            school = At<HappinessBuilding>(8, 8);
            Assert.Equal(0, school.Happiness);
            Destroyer.Cancel(school);
            Assert.Equal(50, school.Happiness);
            Assert.Equal(5, At<HappinessBuilding>(13, 4).Happiness);
        }

        [Fact]
        public void AnUpgradeGivesAtLeastOnePointOfHappiness()
        {
            Begin();
            HappinessBuilding school = At<HappinessBuilding>(8, 8);
            // With a base of 1, activation gives 1 and the upgrade still adds a point, making 2.
            school.baseHappinessValue = 1;
            school.Activate();
            Assert.Equal(1, school.Happiness);
            school.StartUpgrade();
            Pass(601);
            Assert.Equal(2, school.Happiness);
        }

        [Fact]
        public void AnInactiveBuildingLoadsWithoutHappiness()
        {
            Stored("Grid")["14,12"] = "school";
            Stored("Grid_Tile(14,12)")["state"] = "Normal";
            Stored("Grid_Tile(14,12)")["happiness"] = 40;
            Begin();
            // The stored happiness of 40 is not applied, because the loaded school is not
            // activated.
            Assert.Equal(0, At<HappinessBuilding>(14, 12).Happiness);
        }

        [Fact]
        public void TheStartsCarAndWalkerDriveAlongTheRoadsOfTheirTypeAcrossTheBridges()
        {
            Begin();
            Vehicle car = Grid.transform.Find("car").GetComponent<Vehicle>();
            Vehicle walker = Grid.transform.Find("walker").GetComponent<Vehicle>();

            var visited = new List<float>();
            var walked = new List<float>();
            for (int i = 0; i < 400; i++)
            {
                EngineLoop.RunFrame();
                // In every one of the 400 frames the car stays on v = 5.5, the middle of the
                // road's row, and the walker stays on u = 6.5, the walkway's column.
                Assert.Equal(5.5f, car.CurrentLocation.v, 3);
                Assert.Equal(6.5f, walker.CurrentLocation.u, 3);
                visited.Add(car.CurrentLocation.u);
                walked.Add(walker.CurrentLocation.v);
            }
            Assert.Equal(13.5f, visited.Max(), 3);
            // The car reaches u = 13.5, the middle of the last road cell at u = 13, and is back
            // below 13 at the end, so it turned around.
            Assert.True(visited.Last() < 13f);
            Assert.Equal(6.5f, walked.Max(), 3);
            // The car's transform follows its grid point through the same conversion the grid
            // uses.
            Assert.Equal(Grid.GetPositionForGridPoint(car.CurrentLocation), (Vector2)car.transform.localPosition);
        }

        [Fact]
        public void AScriptedVehicleFollowsItsPathWaitsAndComesBack()
        {
            Begin();
            GameObject go = new GameObject("Ferry");
            go.transform.SetParent(Grid.transform, false);
            ScriptedVehicle ferry = go.AddComponent<ScriptedVehicle>();
            ferry.speed = 60f;
            ferry.waitTime = 0;
            // The path is SW twice, then SE, from (10.5, 7.5); the expected end (11.5, 9.5) shows
            // that each SW step adds 1 to v and the SE step adds 1 to u.
            ferry.path = new[] { Direction.SW, Direction.SW, Direction.SE };
            ferry.CurrentLocation = new GridPoint(10.5f, 7.5f);
            // Without Launch, the ferry stays idle through these frames.
            EngineLoop.RunFrames(2);
            Assert.True(ferry.IsIdle());

            ferry.Launch();
            EngineLoop.RunFrames(4);
            // The points are compared through their text rather than as floats.
            Assert.Equal(new GridPoint(11.5f, 9.5f).ToString(), ferry.CurrentLocation.ToString());
            EngineLoop.RunFrames(6);
            Assert.True(ferry.IsIdle());
            // With waitTime 0, six more frames take the ferry back along its path to the start,
            // idle again.
            Assert.Equal(new GridPoint(10.5f, 7.5f).ToString(), ferry.CurrentLocation.ToString());
        }

        [Fact]
        public void TileIconsShowTheHighestPriorityAndRunTheirTapAction()
        {
            Begin();
            Build("shop", 12, 12);
            CIGCommercialBuilding shop = At<CIGCommercialBuilding>(9, 4);
            // The starting shop's profit timer is about 600 s; once 601 s have passed, the cash
            // icon is its only child.
            Assert.InRange(shop.ProfitTimeLeft, 595, 600);
            Pass(601);
            Assert.Equal(119, At<CIGCommercialBuilding>(12, 12).ProfitTimeLeft, 0);
            Transform icon = shop.transform.Cast<Transform>().Single();
            Assert.Equal("cashIcon(Clone)", icon.name);

            GameObject alert = new GameObject("alert");
            GridTileIcon icons = GridTileIcon.Instance(shop);
            // A high-priority icon replaces the shown one after a frame, and removing it brings
            // the previous icon back.
            icons.SetIcon("alert", BuildingIcon.Cash, alert, GridTileIcon.HighPriority);
            EngineLoop.RunFrame();
            Assert.Equal("alert(Clone)", shop.transform.Cast<Transform>().Single().name);
            icons.RemoveIcon("alert");
            EngineLoop.RunFrame();
            icon = shop.transform.Cast<Transform>().Single();

            shop.tile.Hidden = true;
            Assert.True(icon.GetComponent<SpriteRenderer>().enabled);
            // Tapping collects: the icon goes, the profit timer starts again at about 600 s, and
            // the balance holds 25 Cash.
            icon.gameObject.SendMessage("OnClick");
            EngineLoop.RunFrame();
            Assert.Empty(shop.transform.Cast<Transform>());
            Assert.InRange(shop.ProfitTimeLeft, 595, 600);
            Assert.Equal(25m, CIGGameState.Instance.GetValue<Currencies>(CIGGameState.BalanceKey, null).GetValue("Cash"));
        }

        [Fact]
        public void AnIconHidesWithItsTile()
        {
            Begin();
            GridTileIcon icons = GridTileIcon.Instance(Grid[5, 4].Tile);
            GameObject prefab = new GameObject("mark");
            prefab.AddComponent<SpriteRenderer>();
            Grid[5, 4].Tile.Hidden = true;
            // An icon set while its tile is hidden starts disabled and is enabled when the tile
            // shows again.
            icons.SetIcon("mark", BuildingIcon.Cash, prefab, GridTileIcon.LowPriority);
            SpriteRenderer shown = Grid[5, 4].Tile.GetComponentsInChildren<SpriteRenderer>().Last();
            Assert.False(shown.enabled);
            Grid[5, 4].Tile.Hidden = false;
            Assert.True(shown.enabled);
            Assert.Throws<ArgumentException>(() => icons.RemoveIcon(""));
        }

        [Fact]
        public void TheShownIconFollowsItsEntrysNewPrefabAndActionAndANewWinnersAction()
        {
            Begin();
            GridTile house = Grid[5, 4].Tile;
            GridTileIcon icons = GridTileIcon.Instance(house);
            GameObject mark = new GameObject("mark");
            GameObject flag = new GameObject("flag");
            List<string> taps = new List<string>();
            icons.SetIcon("a", BuildingIcon.Cash, mark, GridTileIcon.LowPriority, icon => taps.Add("a"));
            // Setting key "a" again replaces its prefab, so the shown icon becomes the flag.
            icons.SetIcon("a", BuildingIcon.Cash, flag, GridTileIcon.LowPriority, icon => taps.Add("a"));
            EngineLoop.RunFrame();
            Clickable shown = house.GetComponentsInChildren<Clickable>().Single();
            Assert.Equal("flag(Clone)", shown.name);

            icons.SetIcon("b", BuildingIcon.Cash, flag, GridTileIcon.NormalPriority, icon => taps.Add("b"));
            // "b" has the higher priority, so a tap runs its action. Setting "b" again with a new
            // action changes what the same shown icon runs, and the action of "a" never runs.
            shown.gameObject.SendMessage("OnClick");
            icons.SetIcon("b", BuildingIcon.Cash, flag, GridTileIcon.NormalPriority, icon => taps.Add("b again"));
            shown.gameObject.SendMessage("OnClick");
            Assert.Equal(new[] { "b", "b again" }, taps);
        }

        [Fact]
        public void TheSceneryLayersMoveAsTheirCodeComputes()
        {
            Begin();
            Transform island = IsometricIsland.Current.transform;
            Transform sea = island.Find("Sea");
            // The sea is laid out as 20 copies, each named by its offset and placed that far from
            // the original, with no scripts of their own.
            Assert.Equal(20, sea.childCount);
            Transform copy = sea.Find("Sea (2, 3)");
            Assert.Equal(sea.position + new Vector3(2f, 3f, 0f), copy.position);
            Assert.Empty(copy.GetComponents<MonoBehaviour>());

            Transform background = island.Find("Background");
            Vector3 before = background.position;
            IsometricIsland.Current.islandCamera.transform.position += new Vector3(2f, 0f, 0f);
            EngineLoop.RunFrame();
            // Moving the camera by 2 moves the background by 1: it follows at half the camera's
            // pace.
            Assert.Equal(before + new Vector3(1f, 0f, 0f), background.position);

            Transform clouds = island.Find("Clouds");
            Assert.Equal(3, clouds.childCount);
            Vector3 cloud = clouds.GetChild(0).localPosition;
            EngineLoop.RunFrame();
            Vector3 moved = clouds.GetChild(0).localPosition - cloud;
            // One frame's movement lies between 0.2 and 0.5 units times 1/30, with a small
            // tolerance.
            Assert.InRange(moved.x, 0.2f / 30f - 0.0001f, 0.5f / 30f + 0.0001f);
            List<Transform> initial = clouds.Cast<Transform>().ToList();
            // Runs until a cloud that was not there at the start appears, for at most 1,300
            // frames.
            for (int frames = 0; clouds.Cast<Transform>().All(initial.Contains) && frames < 1300; frames++)
            {
                EngineLoop.RunFrame();
            }
            // A new cloud enters at the upstream edge (to a pixel), then moves on in the same frame.
            Bounds spawned = clouds.Cast<Transform>().Last().GetComponent<SpriteRenderer>().bounds;
            // The new cloud's right edge lies within one frame's largest move, plus 0.01, of the
            // island's left bound.
            Assert.InRange(spawned.max.x - IsometricIsland.Current.islandWorldBounds.min.x, 0f, 0.01f + 0.5f / 30f);

            Bounds bounds = IsometricIsland.Current.islandWorldBounds;
            Transform boat = island.Find("Boat");
            // The boat lies inside the island bounds, leaving z aside, and is scaled evenly
            // between 0.8 and 1.2.
            Assert.True(bounds.Contains(new Vector3(boat.localPosition.x, boat.localPosition.y, bounds.center.z)));
            Assert.InRange(boat.localScale.x, 0.8f, 1.2f);
            Assert.Equal(boat.localScale.x, boat.localScale.y);
        }

        [Fact]
        public void CloudsWithoutDelayEnterAtTheEdgeOfTheirScaledArea()
        {
            Start();
            Transform clouds = IsometricIsland.Current.transform.Find("Clouds");
            LinearParticles emitter = clouds.GetComponent<LinearParticles>();
            // Scaling the clouds by 2 and zeroing both delays lets a new cloud enter within the
            // first two frames.
            clouds.localScale = new Vector3(2f, 2f, 1f);
            emitter.minDelay = 0f;
            emitter.maxDelay = 0f;
            // The frames run on a background thread joined with a 5 s limit, so a hang fails the
            // test instead of blocking it.
            Thread frames = new Thread(() => EngineLoop.RunFrames(2)) { IsBackground = true };
            frames.Start();
            Assert.True(frames.Join(TimeSpan.FromSeconds(5)), "the frames did not end");

            // The three clouds present at the start, plus one new one.
            Assert.Equal(4, clouds.childCount);
            Bounds spawned = clouds.GetChild(3).GetComponent<SpriteRenderer>().bounds;
            // The tolerance scales by 2 with the clouds; the new cloud's right edge sits at the
            // emitter's left bound in world space.
            Assert.InRange(spawned.max.x - clouds.TransformPoint(emitter.bounds.min).x, 0f, 0.01f + 2f * 0.5f / 30f + 0.001f);
        }
    }
}
