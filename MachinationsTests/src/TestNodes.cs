using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations;
using Machinations.FromFlash.machinations.model;
using Machinations.Log;
using Machinations.Status;
using NUnit.Framework;

namespace MachinationsTests
{
    /// <summary>
    /// The rules of a run for each node type, the label texts and the file form of node settings.
    /// </summary>
    public class TestNodes
    {
        [Test]
        public void TestConverterPullAll()
        {
            // The converter takes one from each pool and makes one. On the second turn the second
            // pool is empty, so pull-all gives the first pool's resource back.
            var graph = new MachinationsGraph();
            var first = new Pool { StartingResources = 2 };
            var second = new Pool { StartingResources = 1 };
            var converter = new Converter { ActivationMode = ActivationMode.Automatic, PullMode = PullMode.PullAll };
            var made = new Pool();
            new MachinationsNode[] { first, second, converter, made }.ToList().ForEach(graph.AddElement);
            graph.CreateResourceConnection(first, converter, ColorsUtils.InitColor);
            graph.CreateResourceConnection(second, converter, ColorsUtils.InitColor);
            graph.CreateResourceConnection(converter, made, ColorsUtils.InitColor);
            graph.Running = true;
            graph.MoreTurns(2);
            Assert.That(first.ResourceCount == 1 && second.ResourceCount == 0 && made.ResourceCount == 1);
            graph.Running = false;
            Assert.That(first.ResourceCount == 2 && second.ResourceCount == 1 && made.ResourceCount == 0);
        }

        [Test]
        public void TestDrainPullAny()
        {
            // Pull-any takes what is there, although the second input is empty: 2, then the last
            // 1, and the shortage is what lacked. Refilled, the pool is active again after a turn
            // and then gives 2 again.
            var graph = new MachinationsGraph();
            var pool = new Pool { StartingResources = 3 };
            var drain = new Drain { ActivationMode = ActivationMode.Automatic };
            graph.AddElement(pool);
            graph.AddElement(drain);
            graph.AddElement(new Pool());
            graph.CreateResourceConnection(pool, drain, ColorsUtils.InitColor, "2");
            graph.CreateResourceConnection(graph.Elements[2], drain, ColorsUtils.InitColor);
            graph.Running = true;
            graph.OneTurn();
            Assert.That(pool.ResourceCount == 1);
            graph.OneTurn();
            Assert.That(pool.ResourceCount == 0 && pool.Shotage == 1);
            pool.Modify(3);
            graph.MoreTurns(2);
            Assert.That(pool.ResourceCount == 1);
        }

        [Test]
        [TestCase(PullMode.PushAny, "2", 0, 2, 1)]
        [TestCase(PullMode.PushAll, "2", 3, 0, 0)]
        [TestCase(PullMode.PushAny, "100%", 1, 1, 1)]
        public void TestPoolPush(PullMode mode, string label, int left, int toFirst, int toSecond)
        {
            var graph = new MachinationsGraph();
            var pool = new Pool { StartingResources = 3, ActivationMode = ActivationMode.Automatic, PullMode = mode };
            var first = new Pool();
            var second = new Pool();
            graph.AddElement(pool);
            graph.AddElement(first);
            graph.AddElement(second);
            graph.CreateResourceConnection(pool, first, ColorsUtils.InitColor, label);
            graph.CreateResourceConnection(pool, second, ColorsUtils.InitColor, label);
            graph.Running = true;
            graph.OneTurn();
            Assert.That(pool.ResourceCount == left && first.ResourceCount == toFirst && second.ResourceCount == toSecond);
        }

        [Test]
        [TestCase("normal", 2)]
        [TestCase("queue", 1)]
        public void TestDelay(string delayType, int passed)
        {
            // A source sends one resource a turn through a delay of two turns: the first one comes
            // out in turn 3. In turn 4 a normal delay lets the second one out too, while a queue
            // has only just started to count it down.
            var graph = new MachinationsGraph();
            var delay = new Delay { DelayType = delayType };
            var pool = new Pool();
            graph.AddElement(new Source());
            graph.AddElement(delay);
            graph.AddElement(pool);
            graph.CreateResourceConnection(graph.Elements[0], delay, ColorsUtils.InitColor);
            graph.CreateResourceConnection(delay, pool, ColorsUtils.InitColor, "2");
            graph.Running = true;
            graph.MoreTurns(2);
            Assert.That(pool.ResourceCount == 0);
            graph.OneTurn();
            Assert.That(pool.ResourceCount == 1);
            graph.OneTurn();
            Assert.That(pool.ResourceCount == passed);
        }

        [Test]
        public void TestRegisterFormula()
        {
            // The caption is the formula over the state inputs: a is the pool's count.
            var graph = new MachinationsGraph();
            var pool = new Pool { StartingResources = 3 };
            var register = new Register { Caption = "a*2" };
            graph.AddElement(new Source());
            graph.AddElement(pool);
            graph.AddElement(register);
            graph.CreateResourceConnection(graph.Elements[0], pool, ColorsUtils.InitColor);
            graph.CreateStateConnection(pool, register, ColorsUtils.InitColor);
            graph.Running = true;
            Assert.That(register.Value == 6);
            graph.OneTurn();
            Assert.That(register.Value == 8);
            // A group less a number, a negated letter or group, a grouped dice count, a line break
            // and a negative decimal under a decimal comma culture.
            double Evaluate(string formula) => MachinationsRegisterExpression.Evaluate(
                MachinationsRegisterExpression.ToPostFix(formula), new List<string> { "3", "4" });
            Assert.That(Evaluate("(a+b)-2") == 5 && Evaluate("12/-a") == -4 && Evaluate("-(a+b)") == -7);
            Assert.That(Evaluate("(1+1)D1") == 2 && Evaluate("a\r\n+1") == 4);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.That(Evaluate("-1.5*2") == -3); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Test]
        public void TestArtificialPlayerScript()
        {
            // Conditions: a minus after a group, a power before a sum, and a negative decimal under
            // a decimal comma culture.
            double Evaluate(string condition) => MachinationsScriptExpression.Evaluate(
                MachinationsScriptExpression.ToPostFix(condition), null);
            Assert.That(Evaluate("(1+2)-1") == 2 && Evaluate("2^3+1") == 9);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.That(Evaluate("-1.5*2") == -3); }
            finally { CultureInfo.CurrentCulture = culture; }

            // With colour coding off, players reach red nodes too: the first raises the register
            // when 4/-a is -2, the third hands the turn to the second, which raises it again.
            var graph = new MachinationsGraph();
            var register = new Register { Caption = "r", ActivationMode = ActivationMode.Interactive, Color = Colors.Red };
            var first = new ArtificialPlayer { Script = "if(4/-a==-2) increase(r)", ActivationMode = ActivationMode.Passive };
            var second = new ArtificialPlayer { Caption = "y", Script = "increase(r)", ActivationMode = ActivationMode.Passive, Color = Colors.Red };
            var third = new ArtificialPlayer { Script = "activate(y)", ActivationMode = ActivationMode.Passive };
            new MachinationsNode[] { new Pool { Caption = "a", StartingResources = 2 }, register, first, second, third }
                .ToList().ForEach(graph.AddElement);
            graph.Running = true;
            first.Fire();
            Assert.That(register.Value == 1);
            second.Deactivate();
            third.Fire();
            second.Fire();
            Assert.That(register.Value == 2);
        }

        [Test]
        public void TestStepBackBeforeNewPool()
        {
            // A pool added during a run is left as it is when the run steps back before it.
            var graph = new MachinationsGraph();
            var pool = new Pool();
            graph.AddElement(new Source());
            graph.AddElement(pool);
            graph.CreateResourceConnection(graph.Elements[0], pool, ColorsUtils.InitColor);
            var statuses = new StatusHandler(graph);
            graph.Running = true;
            statuses.CreateFirstRecord();
            graph.OneTurn();
            var added = new Pool { StartingResources = 1 };
            graph.AddElement(added);
            graph.OneTurn();
            statuses.RestoreStatus(0);
            Assert.That(pool.ResourceCount == 0 && added.ResourceCount == 1);
        }

        [Test]
        public void TestEndCondition()
        {
            // The condition ">=2" holds after the second turn; the run ends with the caption and
            // takes no more turns.
            var graph = new MachinationsGraph();
            var pool = new Pool();
            var end = new EndCondition { Caption = "rich" };
            graph.AddElement(new Source());
            graph.AddElement(pool);
            graph.AddElement(end);
            graph.CreateResourceConnection(graph.Elements[0], pool, ColorsUtils.InitColor);
            graph.CreateStateConnection(pool, end, ColorsUtils.InitColor, ">=2");
            graph.Running = true;
            graph.OneTurn();
            Assert.That(!graph.Ended);
            graph.OneTurn();
            Assert.That(graph.Ended && graph.EndCondition == "rich");
            graph.OneTurn();
            Assert.That(graph.Step == 2 && pool.ResourceCount == 2);
        }

        [Test]
        [TestCase(ActivationMode.Automatic, 2, 0)]
        [TestCase(ActivationMode.Interactive, 0, 2)]
        public void TestTrigger(ActivationMode mode, int turns, int clicks)
        {
            // The source's trigger fires the passive pool every turn, or at every click of an
            // interactive source, and the pool then pulls one.
            var graph = new MachinationsGraph();
            var source = new Source { ActivationMode = mode };
            var from = new Pool { StartingResources = 5 };
            var to = new Pool();
            graph.AddElement(source);
            graph.AddElement(from);
            graph.AddElement(to);
            graph.CreateResourceConnection(from, to, ColorsUtils.InitColor);
            graph.CreateStateConnection(source, to, ColorsUtils.InitColor, "*");
            graph.Running = true;
            graph.MoreTurns(turns);
            for (int i = 0; i < clicks; i++) source.Click();
            Assert.That(from.ResourceCount == 3 && to.ResourceCount == 2);
        }

        [Test]
        [TestCase(0, 0)]
        [TestCase(1, 1)]
        public void TestTurnPool(int inTurnPool, int produced)
        {
            // A source whose only turn pool is empty stays inhibited.
            var graph = new MachinationsGraph();
            var turnPool = new Pool { StartingResources = inTurnPool };
            var source = new Source();
            var pool = new Pool();
            graph.AddElement(turnPool);
            graph.AddElement(source);
            graph.AddElement(pool);
            turnPool.IsTurnPool = true;
            source.TurnPools.Add(turnPool);
            graph.CreateResourceConnection(source, pool, ColorsUtils.InitColor);
            graph.Running = true;
            graph.OneTurn();
            Assert.That(graph.TurnPools.Single() == turnPool && pool.ResourceCount == produced);
        }

        [Test]
        public void TestDeletedTurnPool()
        {
            // A deleted turn pool is named neither by the graph nor by the source it switched.
            var graph = new MachinationsGraph();
            var turnPool = new Pool();
            var source = new Source();
            graph.AddElement(turnPool);
            graph.AddElement(source);
            turnPool.IsTurnPool = true;
            source.TurnPools.Add(turnPool);
            turnPool.Dispose();
            Assert.That(!graph.TurnPools.Any() && !source.TurnPools.Any());
        }

        [Test]
        public void TestTurnBasedClicks()
        {
            // With two actions a turn, the second click ends the turn.
            var graph = new MachinationsGraph { TimeMode = TimeMode.TurnBased, ActionsPerTurn = 2, Log = new SimulationLog() };
            var source = new Source { ActivationMode = ActivationMode.Interactive };
            var pool = new Pool();
            graph.AddElement(source);
            graph.AddElement(pool);
            graph.CreateResourceConnection(source, pool, ColorsUtils.InitColor);
            graph.Running = true;
            source.Click();
            Assert.That(pool.ResourceCount == 1 && graph.Step == 0 && graph.ActionsThisTurn == 1);
            source.Click();
            Assert.That(pool.ResourceCount == 2 && graph.Step == 1 && graph.ActionsThisTurn == 0);
            // Each click is logged with the step it happened in.
            Assert.That(graph.Log.Actions.Select(a => a.Step).SequenceEqual(new[] { 0, 0 }));
            graph.OneTurn();
            source.Click();
            Assert.That(graph.Log.Actions.Last().Step == 2);
            // A turn of the step button starts with no actions counted either.
            graph.OneTurnWithoutUserActions();
            source.Click();
            Assert.That(graph.Step == 3 && graph.ActionsThisTurn == 1);
        }

        [Test]
        public void TestEventsWaitWhileGraphCannot()
        {
            var graph = new MachinationsGraph();
            var pool = new Pool();
            graph.AddElement(pool);
            int changes = 0;
            pool.Changed += (sender, args) => changes++;
            graph.CanDoEvents = false;
            pool.OnChanged("element_change");
            pool.OnChanged("element_change");
            Assert.That(changes == 0);
            graph.CanDoEvents = true;
            Assert.That(changes == 1);
        }

        [Test]
        public void TestLabelTexts()
        {
            var label = new ConnectionLabel { Text = "" };
            Assert.That(label.Type == LabelType.FixedValue && label.Value == 1);
            label.Text = "3/2";
            Assert.That(label.Value == 3 && label.IntervalType == LabelType.FixedValue && label.Interval == 2);
            label.Modify(2);
            Assert.That(label.Value == 5);
            label.Reset();
            Assert.That(label.Value == 3);
            label.Text = "10%";
            Assert.That(label.Type == LabelType.Probability && label.Value == 10);
            label.Text = "+1";
            Assert.That(label.Type == LabelType.ChangeValue && label.Value == 1);
            label.Text = "*";
            Assert.That(label.Type == LabelType.Trigger);
            label.Text = "==0";
            Assert.That(label.IsCondition() && label.CheckCondition(0) && !label.CheckCondition(1));
            label.Text = "2..4";
            Assert.That(label.CheckCondition(2) && label.CheckCondition(4) && !label.CheckCondition(5));
            label.Text = "D6";
            label.GenerateNewValue();
            Assert.That(label.Type == LabelType.DynamicDice && label.Value >= 1 && label.Value <= 6);
        }

        [Test]
        public void TestNodeSettingsSavedAndLoaded()
        {
            var graph = new MachinationsGraph { TimeMode = TimeMode.TurnBased, ActionsPerTurn = 3, Dice = "D4" };
            var pool = new Pool { StartingResources = 4, Capacity = 5 };
            graph.AddElement(pool);
            pool.IsTurnPool = true;
            graph.AddElement(new Gate { GateType = GateMode.Dice });
            graph.AddElement(new Delay { DelayType = "queue" });
            graph.AddElement(new Register { StartValue = 7, MinValue = -2, MaxValue = 9 });
            graph.AddElement(new ArtificialPlayer { Script = "fire(a)\nendturn()" });
            var connection = graph.CreateResourceConnection(pool, graph.Elements[1], ColorsUtils.InitColor, "10%");
            connection.Thickness = 4;

            var loaded = new MachinationsGraph();
            ProgramControlUtils.LoadGraph(true, loaded, graph.GenerateXml().DocumentElement);

            Assert.That(loaded.TimeMode == TimeMode.TurnBased && loaded.ActionsPerTurn == 3 && loaded.Dice == "D4");
            var loadedPool = (Pool) loaded.Elements[0];
            Assert.That(loadedPool.StartingResources == 4 && loadedPool.ResourceCount == 4 && loadedPool.Capacity == 5);
            Assert.That(loaded.TurnPools.Single() == loadedPool);
            Assert.That(((Gate) loaded.Elements[1]).GateType == GateMode.Dice);
            Assert.That(((Delay) loaded.Elements[2]).DelayType == "queue");
            var register = (Register) loaded.Elements[3];
            Assert.That(register.Value == 7 && register.MinValue == -2 && register.MaxValue == 9);
            Assert.That(((ArtificialPlayer) loaded.Elements[4]).Script == "fire(a)\nendturn()");
            var loadedConnection = (ResourceConnection) loaded.Elements[5];
            Assert.That(loadedConnection.Label.Text == "10%" && loadedConnection.Thickness == 4);
        }
    }
}
