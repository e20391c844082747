/*
 * Checks the goal tree against the balance and other game-state values, using both the goals read
 * from the game's data file and goals added at run time from the "cash-goal" template. StartTree
 * starts the game, records each achieved change as "id=True" or "id=False" in _changes, and runs
 * one frame before handing back the tree. Added goals are created and attached between
 * BeginMutating and EndMutating. The last two tests build trees from inline XML on a new object
 * and check the logged errors and which dependencies were kept.
 */
using System;
using System.Collections.Generic;
using Engine.DependencyTree;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GoalsTests : GameTest
    {
        private readonly List<string> _changes = new List<string>();

        private DependencyTree StartTree()
        {
            Start();
            // Subscribed before the first frame, so changes made while the tree loads are recorded
            // too.
            DependencyTree.Instance.DependencyAchievedChangedEvent += (dependency, achieved) => _changes.Add(dependency.Identifier + "=" + achieved);
            EngineLoop.RunFrame();
            return DependencyTree.Instance;
        }

        private static void Earn(string currency, int amount)
        {
            CIGGameState.Instance.EarnCurrencies(new Currencies(currency, amount));
        }

        private static Dependency AddCashGoal(DependencyTree tree, string id, string target, string value, string key = CIGGameState.BalanceKey)
        {
            DependencyTemplate template = tree.GetTemplate("cash-goal");
            // Copies the template's properties, then sets the one target and the key:
            // AddCashGoal(tree, "min", "min", "100") gives min = 100 on the balance key.
            Dictionary<string, string> properties = new Dictionary<string, string>(template.Properties) { [target] = value, ["key"] = key };
            tree.BeginMutating();
            Dependency goal = tree.CreateDependency(id, properties, template.ClassName);
            tree.Root.AddChild(goal);
            tree.EndMutating();
            return goal;
        }

        [Fact]
        public void TheTreeFromTheDataFileFollowsTheBalanceAndKeepsItsGoalsAcrossARestart()
        {
            DependencyTree tree = StartTree();
            Assert.False(tree["first-goals"].Achieved);

            Earn("Cash", 500);
            Earn("XP", 100);

            // Children are reported before their parents: the three leaf goals, then first-goals,
            // then the root.
            Assert.Equal(new[] { "earn-500-cash=True", "daily-earn-200-cash=True", "earn-100-xp=True", "first-goals=True", "root=True" }, _changes);
            _changes.Clear();
            Restart();
            // The restart makes a new tree instance, so the handler has to be attached again.
            DependencyTree.Instance.DependencyAchievedChangedEvent += (dependency, achieved) => _changes.Add(dependency.Identifier + "=" + achieved);
            EngineLoop.RunFrame();
            Assert.True(DependencyTree.Instance["first-goals"].Achieved);
            // No change events are raised: the reloaded tree already holds the achieved states.
            Assert.Empty(_changes);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AStateGoalIsAchievedWhileItsValueMeetsMinMaxOrEq()
        {
            DependencyTree tree = StartTree();
            Dependency min = AddCashGoal(tree, "min", "min", "100");
            Dependency max = AddCashGoal(tree, "max", "max", "50");
            Dependency eq = AddCashGoal(tree, "eq", "eq", "40");
            Func<string> states = () => string.Join(",", min.Achieved, max.Achieved, eq.Achieved);

            // At a balance of 0, min 100 is unmet, 0 ≤ 50 meets max, and 0 ≠ 40 misses eq.
            Assert.Equal("False,True,False", states());
            Earn("Cash", 40);
            // At 40, eq is met and its progress equals the value.
            Assert.Equal("False,True,True", states());
            Assert.Equal(40, eq.ProgressValue);
            Earn("Cash", 80);
            // At 120, 120 ≥ 100 meets min, 120 > 50 breaks max and 120 ≠ 40 breaks eq;
            // ProgressMaximumValue is the min target.
            Assert.Equal("True,False,False", states());
            Assert.Equal(100, min.ProgressMaximumValue);
        }

        [Fact]
        public void AValueAboveTheIntRangeMeetsItsGoalsWithProgressHeldAtTheIntMaximum()
        {
            DependencyTree tree = StartTree();
            Dependency cash = AddCashGoal(tree, "cash", "min", "1000");
            Dependency stat = AddCashGoal(tree, "stat", "min", "1000", "Stat");

            // 3,000,000,000 is above int.MaxValue (2,147,483,647); "Stat" is set directly as a
            // game-state value instead of being earned.
            CIGGameState.Instance.EarnCurrencies(new Currencies("Cash", 3000000000m));
            CIGGameState.Instance.SetValue("Stat", 3000000000m);

            Assert.True(cash.Achieved);
            Assert.True(stat.Achieved);
            Assert.True(tree["daily-earn-200-cash"].Achieved);
            // Progress is held at int.MaxValue while the goal is still met.
            Assert.Equal(int.MaxValue, cash.ProgressValue);
        }

        [Fact]
        public void AParentIsAchievedOnlyWhileAllItsChildrenAre()
        {
            DependencyTree tree = StartTree();
            // min 0 holds at a balance of 0 and after the earning below, so the parent's own
            // condition never fails here.
            Dependency parent = AddCashGoal(tree, "parent", "min", "0");
            tree.BeginMutating();
            Dictionary<string, string> properties = new Dictionary<string, string>(tree.GetTemplate("cash-goal").Properties) { ["max"] = "10" };
            // The child is created from the class name directly, with max 10 over the template's
            // properties.
            parent.AddChild(tree.CreateDependency("child", properties, "Engine.DependencyTree.GameStateDependency"));
            tree.EndMutating();
            Assert.True(parent.Achieved);

            // 20 > 10 fails the child, so the parent turns false even though its own min 0 still
            // holds.
            Earn("Cash", 20);

            Assert.False(parent.Achieved);
            Assert.Contains("parent=False", _changes);
        }

        [Fact]
        public void ADailyGoalCountsFromTheBalanceAtTheStartOfTheDay()
        {
            DependencyTree tree = StartTree();
            Earn("Cash", 300);
            Assert.True(tree["daily-earn-200-cash"].Achieved);

            // The day changes: the record of start-of-day values is from an earlier day.
            Storage.Get(StorageLifecycle.Game).GetDictionary("GameStateStartOfDay")["day"] = 0L;
            // From here the day counts from the balance of 300: earning 150 gives progress 150 of
            // 200, and 50 more reaches it.
            Earn("Cash", 150);
            Assert.False(tree["daily-earn-200-cash"].Achieved);
            Assert.Equal(150, tree["daily-earn-200-cash"].ProgressValue);
            Earn("Cash", 50);
            Assert.True(tree["daily-earn-200-cash"].Achieved);
        }

        [Fact]
        public void TemplatesAreReadWithTheirClassAndPropertiesAndMakeGoalsThatStartAtOnce()
        {
            DependencyTree tree = StartTree();
            Earn("Cash", 700);

            // With 700 already earned, 700 ≥ 600 meets the goal as soon as it is added.
            Dependency goal = AddCashGoal(tree, "earn-600-cash", "min", "600");

            Assert.Equal("Engine.DependencyTree.GameStateDependency", tree.GetTemplate("cash-goal").ClassName);
            Assert.IsType<GameStateDependency>(goal);
            Assert.Equal(DependencyState.Started, goal.State);
            Assert.True(goal.Achieved);
            Assert.Same(goal, tree["earn-600-cash"]);
        }

        private DependencyTree BuildTree(string body)
        {
            GameObject go = new GameObject("Tree");
            // AddComponent on an inactive object defers Awake until activation, so the tree sees
            // treeXML already set when it starts reading.
            go.SetActive(false);
            go.AddComponent<DependencyTree>().treeXML = new TextAsset("<dependency-tree>" + body + "</dependency-tree>");
            go.SetActive(true);
            return go.GetComponent<DependencyTree>();
        }

        [Theory]
        [InlineData("Nowhere.Goal", "Could not resolve type from string 'Nowhere.Goal'")]
        [InlineData("System.String", "Type 'System.String' is not a subclass of Dependency")]
        public void AGoalOfAClassThatIsNoDependencyIsReportedAndLeftOutWithItsChildren(string className, string error)
        {
            // 'b' is a child of the bad goal 'a', and 'c' is a sibling after it.
            DependencyTree tree = BuildTree("<dependency id='a' class='" + className + "'><dependency id='b'/></dependency><dependency id='c'/>");

            Assert.Contains(Errors, e => e.Contains(error));
            Assert.False(tree.ContainsDependency("a"));
            Assert.False(tree.ContainsDependency("b"));
            Assert.True(tree.ContainsDependency("c"));
        }

        [Theory]
        [InlineData("<dependency id='a'/><dependency id='a'/>", "A dependency with identifier 'a' already exists.")]
        [InlineData("<template id='t'/><dependency id='a'><template id='t'/></dependency>", "A template with identifier 't' already exists.")]
        [InlineData("<dependency id='a'><property name='min'>1</property><property name='min'>2</property></dependency>", "Dependency 'a' contains a duplicate property 'min'.")]
        public void ADuplicateIsReportedAndStopsTheReading(string body, string error)
        {
            // 'later' follows the duplicate, so its absence shows the reading stopped; IsMutating
            // being false shows the mutation was closed despite the error.
            BuildTree(body + "<dependency id='later'/>");

            Assert.Contains(Errors, e => e.Contains(error));
            Assert.False(DependencyTree.Instance.ContainsDependency("later"));
            Assert.False(DependencyTree.Instance.IsMutating);
        }
    }
}
