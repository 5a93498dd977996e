/*
 * Each test builds a scenario graph in code, writes the project through ScenarioHarness, plays it,
 * and then reads variables back from the player's VariablesManager. NewGraph must run first in
 * every test, because it makes the fresh scenario and sets _project and _graph, which every other
 * helper adds blocks and links to. Play writes the project, plays it and asserts that the harness
 * ended, so every test also checks that the scenario stopped. Marks append one digit each, for
 * example 0, then 1, then 12, so a run of three blocks reads as a three-digit number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using UnityEngine;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// The block rules the scenario player rests on, each played through VTSPlayer: which output a
    /// block takes, the order of repeated outputs, returns, the flattening of groups and functions,
    /// and the fallback for a block type the library does not know. Every path the graph takes
    /// appends one digit to the variable "t", so the digits give the order the blocks ran in.
    /// </summary>
    [Collection("Start")]
    public class BlockRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test owns its own harness, and
        /// Dispose releases it.
        /// </summary>
        private readonly ScenarioHarness _harness = new ScenarioHarness();
        /// <summary>
        /// Both fields are set by NewGraph; Link, SetVar and Mark work on whatever graph it made
        /// last.
        /// </summary>
        private Project _project;
        private Graph _graph;

        public void Dispose()
        {
            _harness.Dispose();
        }

        /// <summary>
        /// With a = 20, "a &gt; 10" is met, so output 0 reaches Mark(1) and t = 0 * 10 + 1 = 1.
        /// With a = 5, only "a &gt; 4" holds, which gives mark 2. With a = 1, neither holds and the
        /// third output gives mark 3.
        /// </summary>
        [Theory]
        [InlineData(20, 1)]
        [InlineData(5, 2)]
        [InlineData(1, 3)]
        public void Condition_TakesTheFirstMetConditionElseTheLastOutput(int a, int expectedMark)
        {
            var start = NewGraph();
            var init = SetVar(("t", "0"), ("a", a.ToString()));
            var condition = _graph.AddBlock<ConditionBlock>(Vector2.zero);
            condition.Conditions[0].Expression.Value = "a > 10";
            var second = DataObject.Create<Condition>();
            second.Expression.Value = "a > 4";
            condition.Conditions.Add(second);
            // Outputs 0 and 1 go with the two conditions; the output added here is the one taken
            // when neither is met, as the a = 1 case expects.
            condition.AddConnector(EBlockConnectorType.Output);
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            _graph.AddLink(init, condition);
            // Every output leads to its own single mark and then the end, so t ends as one digit
            // naming the output taken.
            for (int i = 0; i < 3; i++)
            {
                var mark = Mark(i + 1);
                Link(condition, i, mark);
                _graph.AddLink(mark, end);
            }

            Play();

            Assert.Equal(expectedMark, Variable("t"));
        }

        [Fact]
        public void Sequence_TakesItsOutputsInTurnAndWraps()
        {
            var sequence = NewGraphWithRouter<SequenceBlock>(3);

            // Four passes over three outputs give 1, 2, 3 and then 1 again after wrapping, so t =
            // 1231.
            PlayLoop(sequence, 4);

            Assert.Equal(1231, Variable("t"));
        }

        [Fact]
        public void RandomOnce_UsesEachOtherOutputOnceThenFallsBackToTheFirst()
        {
            var random = NewGraphWithRouter<RandomBlock>(5);
            random.TriggerOnlyOnce.Value = true;

            // Six passes over five outputs: four passes use up outputs 1 to 4, and the last two
            // can only take output 0.
            PlayLoop(random, 6);

            // Outputs 1 to 4 (marks 2 to 5) in any order, then output 0 (mark 1) for good.
            string marks = Variable("t").ToString();
            // The first four digits are sorted before comparing, because the random order differs
            // from run to run.
            char[] firstFour = marks.Substring(0, 4).ToCharArray();
            Array.Sort(firstFour);
            Assert.Equal("2345", new string(firstFour));
            Assert.Equal("11", marks.Substring(4));
        }

        [Fact]
        public void Foreach_GivesEachElementInOrderThenLeavesByTheFirstOutput()
        {
            var start = NewGraph();
            // The expected 456 shows that createListRange(4, 6) holds 4, 5 and 6, both ends
            // included.
            var init = SetVar(("t", "0"), ("list", "createListRange(4, 6)"));
            var foreachBlock = _graph.AddBlock<ForeachBlock>(Vector2.zero);
            foreachBlock.Collection.Value = "list";
            foreachBlock.Element.Value = "e";
            foreachBlock.Index.Value = "i";
            var step = SetVar(("t", "t * 10 + e"));
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            _graph.AddLink(init, foreachBlock);
            Link(foreachBlock, 1, step);
            // The body loops back into the foreach block's second input, not its first, which is
            // what Link would choose; this is the input that moves to the next element.
            _graph.AddLink(step, step.FirstOutputID, foreachBlock, foreachBlock.Inputs[1].ID.Value);
            Link(foreachBlock, 0, end);

            Play();

            // t takes one digit per element: 0, then 4, then 45, then 456.
            Assert.Equal(456, Variable("t"));
            Assert.Equal(3, Variable("i"));
        }

        [Fact]
        public void ReturnToCheckpoint_RunsAgainFromTheLastCheckpointPassed()
        {
            var start = NewGraph();
            var init = SetVar(("n", "0"));
            var checkpoint = _graph.AddBlock<CheckpointBlock>(Vector2.zero);
            var step = SetVar(("n", "n + 1"));
            var condition = _graph.AddBlock<ConditionBlock>(Vector2.zero);
            condition.Conditions[0].Expression.Value = "n < 3";
            var back = _graph.AddBlock<ReturnBlock>(Vector2.zero);
            back.Mode.Value = EReturnMode.LastCheckpoint;
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            // init sits before the checkpoint, so a return does not reset n to 0.
            _graph.AddLink(init, checkpoint);
            _graph.AddLink(checkpoint, step);
            _graph.AddLink(step, condition);
            Link(condition, 0, back);
            Link(condition, 1, end);

            Play();

            // Trace: n becomes 1, and 1 < 3 returns to the checkpoint; n becomes 2 and returns
            // again; n becomes 3, the condition fails and output 1 reaches the end.
            Assert.Equal(3, Variable("n"));
            Assert.True(_harness.Main.CurrentGame.HasFinished.Value);
        }

        [Fact]
        public void ReturnToLastBlock_WithNothingToReturnTo_EndsTheScenario()
        {
            // The graph has no ScenarioEndBlock, so the play ends without the game being marked
            // finished.
            var start = NewGraph();
            var init = SetVar(("t", "1"));
            var back = _graph.AddBlock<ReturnBlock>(Vector2.zero);
            back.Mode.Value = EReturnMode.LastBlock;
            _graph.AddLink(start, init);
            _graph.AddLink(init, back);

            Play();

            Assert.True(_harness.Ended);
            Assert.Equal(1, Variable("t"));
            Assert.False(_harness.Main.CurrentGame.HasFinished.Value);
        }

        /// <summary>
        /// A plain group is run through its inner graph; each call of a function runs its graph
        /// with the call's argument (or the parameter's default) and comes back to that caller;
        /// a call to a function that does not exist goes straight on.
        /// </summary>
        [Fact]
        public void GroupsAndFunctions_AreFlattenedAndFunctionsReturnToTheirCaller()
        {
            var start = NewGraph();
            var init = SetVar(("t", "0"));
            var group = _graph.AddBlock<GroupBlock>(Vector2.zero);
            FillGroup(group, SetVarIn(group.Graph, ("t", "t * 10 + 5")));
            var function = _graph.AddBlock<GroupBlock>(Vector2.zero);
            function.Name.Value = "f";
            function.IsFunction.Value = true;
            var param = DataObject.Create<FunctionParam>();
            param.VariableName.Value = "p";
            param.Expression.Value = "9";
            function.FunctionParams.Add(param);
            FillGroup(function, SetVarIn(function.Graph, ("t", "t * 10 + p")));
            // Trace: the group makes t = 5, the calls with 1 and 2 make 51 and 512, the default 9
            // makes 5129, and the missing function adds nothing.
            var callOne = Call("f", "1");
            var callTwo = Call("f", "2");
            var callDefault = Call("f", null);
            var callMissing = Call("missing", null);
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            _graph.AddLink(init, group);
            _graph.AddLink(group, callOne);
            _graph.AddLink(callOne, callTwo);
            _graph.AddLink(callTwo, callDefault);
            _graph.AddLink(callDefault, callMissing);
            _graph.AddLink(callMissing, end);

            Play();

            Assert.Equal(5129, Variable("t"));
            Assert.True(_harness.Main.CurrentGame.HasFinished.Value);
        }

        [Fact]
        public void UnknownBlockType_BecomesTheDefaultBlockAndTheGraphGoesOn()
        {
            var start = NewGraph();
            var init = SetVar(("t", "1"));
            var unknown = _graph.AddBlock<EmptyBlock>(Vector2.zero);
            var after = Mark(2);
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            _graph.AddLink(init, unknown);
            _graph.AddLink(unknown, after);
            _graph.AddLink(after, end);
            _harness.Write(_project);
            string file = Path.Combine(_harness.ProjectFolder, "ProjectOptions.data");
            string json = File.ReadAllText(file);
            // $1 keeps the block-type key and its whitespace and swaps only the value "Empty"; the
            // NotEqual check below fails the test if the pattern no longer matches the saved file.
            string renamed = Regex.Replace(json, "(\"" + Block.BLOCK_TYPE_KEY + "\"\\s*:\\s*)\"Empty\"", "$1\"NoSuchBlock\"");
            Assert.NotEqual(json, renamed);
            File.WriteAllText(file, renamed);

            // The harness is played directly, because Play would write the project again and
            // overwrite the edited file.
            _harness.Play();

            Assert.True(_harness.Ended);
            var loaded = _harness.Main.Scenario.Graph.Blocks.Find(b => b.Type == "NoSuchBlock");
            Assert.IsType<UnknownBlock>(loaded);
            // t going from 1 to 12 shows that the unknown block passed control on to Mark(2).
            Assert.Equal(12, Variable("t"));
            Assert.True(_harness.Main.CurrentGame.HasFinished.Value);
        }

        [Fact]
        public void ExpectedAnswerExpressions_ReferenceTheVariablesTheyUse()
        {
            var start = NewGraph();
            // The answer blocks are left unlinked; only their expressions are looked at for the
            // variables they reference.
            _graph.AddLink(start, _graph.AddBlock<ScenarioEndBlock>(Vector2.zero));
            var digicode = _graph.AddBlock<DigicodeBlock>(Vector2.zero);
            digicode.ExpectedAnswerExpression.Value = "code + offset";
            var numeric = _graph.AddBlock<NumericFieldBlock>(Vector2.zero);
            numeric.ExpectedAnswerExpression.Value = "round(total / 2)";
            var text = _graph.AddBlock<TextFieldBlock>(Vector2.zero);
            text.ExpectedAnswerExpression.Value = "name";

            Play();
            var variables = VTSEngine.Instance.Project.GetVariablesRefs().Variables.Keys;

            // round is a function, not a variable, so only four names are expected; sorting
            // ordinally keeps the check independent of the dictionary's order.
            Assert.Equal(new[] { "code", "name", "offset", "total" }, variables.OrderBy(name => name, StringComparer.Ordinal));
        }

        /// <summary>
        /// A new scenario whose graph holds only its start block.
        /// </summary>
        private Block NewGraph()
        {
            // Every call replaces _project and _graph, so blocks made before it belong to the
            // earlier scenario.
            var scenario = _harness.NewScenario(out _project);
            _graph = scenario.Graph;
            return _graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
        }

        /// <summary>
        /// A new graph and a block with the given number of outputs for PlayLoop.
        /// </summary>
        private TBlock NewGraphWithRouter<TBlock>(int outputs) where TBlock : Block, new()
        {
            NewGraph();
            var router = _graph.AddBlock<TBlock>(Vector2.zero);
            // Outputs are only added, never removed, so a block that already has more outputs than
            // asked keeps them all.
            while (router.Outputs.Count < outputs)
            {
                router.AddConnector(EBlockConnectorType.Output);
            }
            return router;
        }

        /// <summary>
        /// Plays a loop that reaches router the given number of times; output i marks i + 1.
        /// </summary>
        private void PlayLoop(Block router, int passes)
        {
            // PlayLoop reuses the start block that NewGraph made, so it must follow
            // NewGraphWithRouter on the same graph.
            var start = _graph.Blocks.Find(b => b is ScenarioStartBlock);
            var init = SetVar(("t", "0"), ("n", "0"));
            var condition = _graph.AddBlock<ConditionBlock>(Vector2.zero);
            // Each mark also adds one to n, so the loop reaches the router exactly passes times
            // before output 1 leads to the end, and t holds passes digits.
            condition.Conditions[0].Expression.Value = "n < " + passes;
            var end = _graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            _graph.AddLink(start, init);
            _graph.AddLink(init, condition);
            Link(condition, 0, router);
            Link(condition, 1, end);
            for (int i = 0; i < router.Outputs.Count; i++)
            {
                var mark = SetVar(("t", "t * 10 + " + (i + 1)), ("n", "n + 1"));
                Link(router, i, mark);
                _graph.AddLink(mark, condition);
            }

            Play();
        }

        private void Play()
        {
            _harness.Write(_project);
            _harness.Play();
            Assert.True(_harness.Ended);
        }

        private int Variable(string name)
        {
            // The variable name is given as the failure message, so a missing variable shows which
            // one it was.
            Assert.True(_harness.Main.VariablesManager.TryGetValue(name, out object value), name);
            return Convert.ToInt32(value);
        }

        private void Link(Block source, int outputIndex, Block target)
        {
            // The link always lands on the target's first input; a different input needs
            // _graph.AddLink with explicit ids.
            _graph.AddLink(source, source.Outputs[outputIndex].ID.Value, target, target.FirstInputID);
        }

        private SetVarBlock Mark(int digit)
        {
            return SetVar(("t", "t * 10 + " + digit));
        }

        private SetVarBlock SetVar(params (string Name, string Expression)[] setters)
        {
            return SetVarIn(_graph, setters);
        }

        private static SetVarBlock SetVarIn(Graph graph, params (string Name, string Expression)[] setters)
        {
            var block = graph.AddBlock<SetVarBlock>(Vector2.zero);
            // Clearing first leaves the block with only the setters given here, run in the order
            // they are given.
            block.VarSetters.Clear();
            foreach (var (name, expression) in setters)
            {
                var setter = DataObject.Create<VarSetter>();
                setter.VariableName.Value = name;
                setter.Expression.Value = expression;
                block.VarSetters.Add(setter);
            }
            return block;
        }

        /// <summary>
        /// Puts block between the group's inner start and end.
        /// </summary>
        private static void FillGroup(GroupBlock group, Block block)
        {
            // Removing every inner link lets the group's start reach only the given block, which
            // then leads on to the group's end.
            group.Graph.Links.Clear();
            group.Graph.AddLink(group.StartBlock, block);
            group.Graph.AddLink(block, group.EndBlock);
        }

        private FunctionCallBlock Call(string function, string argument)
        {
            var call = _graph.AddBlock<FunctionCallBlock>(Vector2.zero);
            call.FunctionName.Value = function;
            // A null argument leaves p without an override, so the call falls back to the
            // parameter's default expression, 9.
            if (argument != null)
            {
                call.ParamsOverrides.GetOrCreate("p", argument);
            }
            return call;
        }
    }
}
