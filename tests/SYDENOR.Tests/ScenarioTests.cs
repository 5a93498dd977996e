/*
 * Plays small projects end to end: each test builds a scenario graph through ScenarioHarness
 * (NewScenario, blocks and links, Write), launches the player, runs frames until the scenario ends
 * and reads variables, scores, scene switches and saved-game state from the harness's
 * ScenarioMain. Interactive tests wait for a block's UI and press its buttons by child name;
 * others answer the saved-game dialog, upgrade an old project or call a local HTTP listener. Two
 * tests check a media displayer and a SCORM-held badge without playing a graph. Private helpers
 * build a one-scene graph, branch every output into a "branch" variable and fill a SetVar block's
 * setter.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using SYDENOR.VTS.PLM.PageHome;
using SYDENOR.VTS.Retrocompatibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// A project loaded and played through VTSPlayer, from the scenario's start to its end.
    /// </summary>
    [Collection("Start")]
    public class ScenarioTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so every test, even those playing no project, gets a
        /// fresh harness: reset frame loop, new temporary folder, engine initialised.
        /// </summary>
        private readonly ScenarioHarness _harness = new ScenarioHarness();

        public void Dispose()
        {
            // Unhooks the scene callback, turns real-time pacing off and deletes the temporary
            // folder, so a test that sets FrameLoop.PaceToRealTime does not leave it on for the
            // next.
            _harness.Dispose();
        }

        [Fact]
        public void Play_RunsTheGraphToItsEndWithVariablesAndScore()
        {
            var scenario = _harness.NewScenario(out var project);
            // The skill is in the project before CheckScenarioSkills runs on the scenario; its ID
            // is what GetSkillScore reads at the end.
            var skill = project.CreateProjectElement<Skill>();
            project.Skills.Add(skill);
            ScoreData.CheckScenarioSkills(scenario);

            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var setVar = graph.AddBlock<SetVarBlock>(Vector2.zero);
            // a = 5, so the condition "a > 4" holds and its first output leads to the score; the
            // second output goes to wrongWay, whose "wrong" variable must stay unset.
            Set(setVar, "a", "2 + 3");
            var scene = _harness.AddScene(graph);
            var condition = graph.AddBlock<ConditionBlock>(Vector2.zero);
            condition.Conditions[0].Expression.Value = "a > 4";
            // The score block's first entry gives 7, the value expected both from GetSkillScore
            // and in the list getSkillScores() returns.
            var score = graph.AddBlock<ScoreBlock>(Vector2.zero);
            ((DictionaryData)score.Scores[0]).GetOrCreate("Score", 0).Value = 7;
            var counter = graph.AddBlock<CounterBlock>(Vector2.zero);
            var wrongWay = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(wrongWay, "wrong", "1");
            var readScores = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(readScores, "scores", "getSkillScores()");
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            // The two-argument AddLink joins blocks with one way on; blocks with several outputs
            // are linked by output ID and the target's FirstInputID.
            graph.AddLink(start, setVar);
            graph.AddLink(setVar, scene);
            graph.AddLink(scene, condition);
            graph.AddLink(condition, condition.Outputs[0].ID.Value, score, score.FirstInputID);
            graph.AddLink(condition, condition.Outputs[1].ID.Value, wrongWay, wrongWay.FirstInputID);
            graph.AddLink(score, counter);
            graph.AddLink(counter, counter.Outputs[0].ID.Value, readScores, readScores.FirstInputID);
            graph.AddLink(readScores, end);
            _harness.Write(project);

            _harness.Play();

            Assert.True(_harness.Ended);
            // One Scene block in the graph gives one finished scene switch.
            Assert.Equal(1, _harness.SceneSwitches);
            Assert.Equal(scene.Scene.ID.Value, VTSEngine.Instance.Scene.ID.Value);
            Assert.True(_harness.Main.VariablesManager.TryGetValue("a", out object a));
            // Convert.ToInt32 lets the check pass whatever numeric type the expression left in the
            // variable.
            Assert.Equal(5, Convert.ToInt32(a));
            Assert.False(_harness.Main.VariablesManager.TryGetValue("wrong", out _));
            Assert.Equal(7, _harness.Main.CurrentGame.GetSkillScore(skill.ID.Value));
            Assert.True(_harness.Main.VariablesManager.TryGetValue("scores", out object scores));
            // One skill, so the enumerable holds a single score, 7.
            Assert.Equal(new object[] { 7 }, Assert.IsAssignableFrom<System.Collections.IEnumerable>(scores).Cast<object>());
            Assert.True(_harness.Main.CurrentGame.HasFinished.Value);
            // A finished scenario is expected to leave the player's last game saved.
            Assert.True(VTSPlayer.Instance.LastGameSaved);
        }

        [Fact]
        public void MessageThenMcq_AnsweredThroughTheirButtons_TakeTheBranchAndScoreOfTheAnswer()
        {
            // The second answer: its own output and score, not the first's.
            const int picked = 1;
            var scenario = _harness.NewScenario(out var project);
            var skill = project.CreateProjectElement<Skill>();
            project.Skills.Add(skill);
            ScoreData.CheckScenarioSkills(scenario);

            var sceneGraph = NewSceneGraph(scenario, out var sceneStart);
            var message = sceneGraph.AddBlock<MessageBlock>(Vector2.zero);
            var mcq = sceneGraph.AddBlock<McqBlock>(Vector2.zero);
            // The new McqBlock gets a second answer; connector counts are then forced, and
            // AddBranches links every output the block ends up with.
            mcq.Answers.Add(DataObject.Create<McqAnswer>());
            mcq.ForceConnectorsCount(1, 2);
            ((DictionaryData)mcq.Answers[0].Scores[0]).GetOrCreate("Score", 0).Value = 4;
            ((DictionaryData)mcq.Answers[1].Scores[0]).GetOrCreate("Score", 0).Value = -2;
            // The scene graph's existing links are dropped so that its start leads only to the
            // message, then the question.
            sceneGraph.Links.Clear();
            sceneGraph.AddLink(sceneStart, message);
            sceneGraph.AddLink(message, mcq);
            AddBranches(sceneGraph, mcq);
            _harness.Write(project);

            // The user reads the message and continues, then checks an answer and validates.
            _harness.Launch();
            // The message UI takes a click once its CanvasGroup blocks raycasts; the
            // null-conditional covers frames before it exists, and comparing with true turns the
            // nullable result into a plain bool.
            Assert.True(_harness.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIMessagePlayer>()?.GetComponent<CanvasGroup>().blocksRaycasts == true));
            Click(UnityEngine.Object.FindObjectOfType<UIMessagePlayer>(), "_validateButton");
            Assert.True(_harness.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIMcqPlayer>() != null));
            var ui = UnityEngine.Object.FindObjectOfType<UIMcqPlayer>();
            // The answer is found by ModelIndex, not child order; picked = 1 scores -2 against the
            // first answer's 4, so both the branch and the score tell which output was taken.
            var answer = ui.GetComponentsInChildren<UIPlayerMcqAnswer>().Single(a => a.ModelIndex == picked);
            // The toggle and the validate button are pressed through pointer events, as a user's
            // clicks would be.
            answer.Toggle.OnPointerClick(new PointerEventData(EventSystem.current));
            Click(ui, "_validateButton");
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            Assert.True(_harness.Main.VariablesManager.TryGetValue("branch", out object branchTaken));
            Assert.Equal(picked, Convert.ToInt32(branchTaken));
            Assert.Equal(-2, _harness.Main.CurrentGame.GetSkillScore(skill.ID.Value));
        }

        [Fact]
        public void Menu_WithAChoiceFilteredOut_TakesTheOutputOfTheClickedChoice()
        {
            var scenario = _harness.NewScenario(out var project);
            var sceneGraph = NewSceneGraph(scenario, out var sceneStart);
            var menu = sceneGraph.AddBlock<MenuBlock>(Vector2.zero);
            menu.Template.Value = "CenterList";
            // Of its three choices, the first's condition is not met: the second is shown first.
            menu.Choices[0].Condition.Value = "1 > 2";
            sceneGraph.Links.Clear();
            sceneGraph.AddLink(sceneStart, menu);
            AddBranches(sceneGraph, menu);
            _harness.Write(project);

            _harness.Launch();
            // Choices.Count > 0 is false while no UIMenu exists, since a lifted comparison with
            // null gives false.
            Assert.True(_harness.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIMenu>()?.Choices.Count > 0));
            var shown = UnityEngine.Object.FindObjectOfType<UIMenu>().Choices;
            Assert.Equal(2, shown.Count);
            // shown[0] is the second model choice, the first being filtered out, so the expected
            // branch is 1: outputs follow the model's choices, not their positions on screen.
            Click(shown[0], "_button");
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            Assert.True(_harness.Main.VariablesManager.TryGetValue("branch", out object branchTaken));
            Assert.Equal(1, Convert.ToInt32(branchTaken));
        }

        [Fact]
        public void FrontMedia_SizedToAZone_FitsInsideIt()
        {
            // A front media's displayer showing an image four times wider than high.
            var displayer = new GameObject("FrontMedia").AddComponent<RectTransform>().gameObject.AddComponent<RawImage>().gameObject.AddComponent<VTS.Medias.UIMediaDisplayer>();
            var editable = displayer.gameObject.AddComponent<UIEditableMedia>();
            // _currentType is private, so reflection marks the displayer as showing an image
            // before SetImage is given a 400 by 100 texture.
            typeof(VTS.Medias.UIMediaDisplayer).GetField("_currentType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(displayer, VTS.Medias.EMediaType.Image);
            displayer.SetImage(new Texture2D(400, 100));

            // Half of a 200 by 200 zone gives 100 wide; keeping the texture's 4:1 ratio gives 25
            // high, which fits, hence (100, 25).
            editable.ApplySize(0.5f, new Rect(0, 0, 200, 200));

            Assert.Equal(new Vector2(100, 25), displayer.GetComponent<RectTransform>().sizeDelta);
        }

        [Fact]
        public void Badge_WonInAScormSession_IsHeldByTheGame()
        {
            var badge = DataObject.Create<Badge>();
            badge.ID.Value = "badge-1";
            // The learning platform's page starts the session, then answers with the learner and
            // no saved data, through the callbacks it calls by name.
            var scorm = VTS.PL.SP.Scorm.ScormWrapper.Instance;
            scorm.Init("2004", "5.0.0");
            // Both callbacks are private and invoked by reflection with the replies the platform's
            // page sends: the learner's login, then the suspend data.
            foreach (var (callback, reply) in new[] { ("GetLoginCallback", "learner-1"), ("GetSuspendDataCallback", "") })
            {
                typeof(VTS.PL.SP.Scorm.ScormWrapper).GetMethod(callback, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(scorm, new object[] { reply });
            }
            var game = new GameData(null);
            game.Create(null);

            // The game is created apart from any played scenario; the first AddBadgeIfNew for an
            // ID returns true and the badge is then held.
            Assert.True(game.AddBadgeIfNew(badge.ID));
            Assert.True(game.HasBadge(badge));
        }

        /// <summary>
        /// Resumed, only the second scene is entered again: one switch; refused, both scenes play:
        /// two. b = a * 2 is 10 either way, since a is 5 whether saved or set again.
        /// </summary>
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        public void SavedGame_TakenResumesAtTheSceneWhereItStopped_RefusedStartsAgain(bool resume, int sceneSwitches)
        {
            var scenario = _harness.NewScenario(out var project);
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var setA = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(setA, "a", "5");
            var first = _harness.AddScene(graph);
            var second = _harness.AddScene(graph);
            var secondGraph = second.Scene.Graph;
            var wait = secondGraph.AddBlock<WaitBlock>(Vector2.zero);
            // The two-second wait keeps the second scene running long enough for the first session
            // to be stopped inside it.
            wait.Duration.Value = 2f;
            secondGraph.Links.Clear();
            secondGraph.AddLink(second.Scene.StartBlock, wait);
            // The scene graph's links are replaced so that its start goes through the wait to its
            // root SceneEndBlock.
            secondGraph.AddLink(wait, secondGraph.GetRootBlock<SceneEndBlock>());
            var setB = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(setB, "b", "a * 2");
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, setA);
            graph.AddLink(setA, first);
            graph.AddLink(first, second);
            graph.AddLink(second, setB);
            graph.AddLink(setB, end);
            _harness.Write(project);

            // First session: stopped while the second scene waits; entering it saved the game.
            _harness.Launch();
            // Waits for the graph player to reach the wait block, inside the second scene whose
            // entry saved the game.
            Assert.True(_harness.RunUntil(() => _harness.Main?.GraphManager?.Current is VTS.PL.SP.GraphPlayer.PlayerWaitBlock));
            // Ending here makes the player leave ScenarioScene, which the harness's scene callback
            // turns into Ended for the first session.
            _harness.Main.ForceEndScenario();
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            // Second session: the player offers the saved game; taken, it starts again at the
            // second scene with "a" as it was saved (the block setting it is not run again);
            // refused, the scenario starts again from its start.
            _harness.Launch();
            Assert.True(_harness.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIDialog>() != null));
            // Answer clicks the dialog's _validateButton to resume or its _noButton to refuse.
            _harness.Answer(resume);
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            Assert.True(_harness.Main.CurrentGame.HasFinished.Value);
            Assert.Equal(sceneSwitches, _harness.SceneSwitches);
            Assert.True(_harness.Main.VariablesManager.TryGetValue("b", out object b));
            Assert.Equal(10, Convert.ToInt32(b));
        }

        [Fact]
        public void AutoLaunchFirstTime_AfterAFinishedGame_OpensTheHomePageInstead()
        {
            var scenario = _harness.NewScenario(out var project);
            // With AutoLaunchFirstTime set, a finished game already on disk should stop the
            // scenario launching by itself.
            project.AutoLaunchFirstTime.Value = true;
            NewSceneGraph(scenario, out _);
            _harness.Write(project);

            // First start: the scenario launches by itself and its finished game is saved.
            _harness.Play();
            Assert.True(_harness.Ended);
            Assert.True(VTSPlayer.Instance.LastGameSaved);

            // Second start of the player, its saved games not read yet (as VTSPlayer.Init leaves them):
            // a finished game exists on disk, so the home page opens instead.
            VTSPlayer.Instance.SavedGames = new System.Collections.Generic.List<GameData>();
            _harness.Launch();
            // Within 600 frames no ScenarioMain is expected to appear, so RunUntil returning false
            // is the pass.
            Assert.False(_harness.RunUntil(() => _harness.Main != null, 600));
            Assert.Equal("ProjectMenuScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void OldProject_IsUpgradedOnLoadThenPlays()
        {
            var scenario = _harness.NewScenario(out var project);
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var flag = graph.AddBlock<FlagBlock>(Vector2.zero);
            // Both the flag and the checked name start with "_", the form the FlagNames step
            // upgrades; the check's first output ends the scenario, its second sets "wrong".
            flag.FlagInfo.Key.Value = "_done";
            var check = graph.AddBlock<CheckFlagsBlock>(Vector2.zero);
            ((StringData)check.Flags[0]).Value = "_done";
            var wrongWay = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(wrongWay, "wrong", "1");
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, flag);
            graph.AddLink(flag, check);
            graph.AddLink(check, check.Outputs[0].ID.Value, end, end.FirstInputID);
            graph.AddLink(check, check.Outputs[1].ID.Value, wrongWay, wrongWay.FirstInputID);

            // As a version before the FlagNames step wrote it: flags could start with "_", and
            // scenarios had a difficulty level.
            project.RetrocompatibilitySteps.Clear();
            // Marks every step from TextModelDictionaries up to, but not including, FlagNames as
            // done, so the project reads as written before FlagNames.
            for (var step = EUpgradeSteps.TextModelDictionaries; step < EUpgradeSteps.FlagNames; step++)
            {
                project.RetrocompatibilitySteps.Add(new StringData(step.ToString()));
            }
            scenario.Options.GetOrCreate("DifficultyLevel", 2);
            // A name with a CRLF line break, expected back with LF only after the upgrade.
            scenario.Name.GetText(true).Value = "Fire\r\ndrill";
            var info = DataObject.Create<ProjectInfo>();
            // The info file holds the same step count, as an int, beside the project file.
            info.UpgradeStepsCount.Value = (int)EUpgradeSteps.FlagNames;
            _harness.Write(project, info);

            // The player's project list opens a project of an older version: it loads it,
            // upgrades it (files written again), then plays it.
            var manager = PlayerProjectManager.Instance;
            FrameLoop.RunFrame();
            // Directory is set after the info is written, pointing OpenProject at the harness's
            // project folder.
            info.Directory = _harness.ProjectFolder;
            manager.OpenProject(new ProjectInfoController(info));
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            Assert.Equal("Fire\ndrill", _harness.Main.Scenario.Name.GetText(true).Value);
            Assert.False(_harness.Main.Scenario.Options.ContainsKey("DifficultyLevel"));
            // After the upgrade the flag is read as the variable "F_done" holding true; when
            // absent the comparison is against null and fails.
            Assert.Equal(true, _harness.Main.VariablesManager.TryGetValue("F_done", out object done) ? done : null);
            Assert.False(_harness.Main.VariablesManager.TryGetValue("wrong", out _));
            // Loading the folder again reads the files the upgrade rewrote: the info's step count
            // and the project's step list must both reach GetStepCount.
            ScenarioHarness.Run(VTSPlayer.Instance.LoadProject(_harness.ProjectFolder));
            Assert.Equal(ProjectUpgrader.GetStepCount(), VTSEngine.Instance.ProjectInfo.UpgradeStepsCount.Value);
            Assert.Equal(ProjectUpgrader.GetStepCount(), VTSEngine.Instance.Project.RetrocompatibilitySteps.Count);
        }

        [Fact]
        public void Foreach_OverAnUnknownVariable_ReportsItsError()
        {
            var scenario = _harness.NewScenario(out var project);
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var scene = _harness.AddScene(graph);
            var foreachBlock = graph.AddBlock<ForeachBlock>(Vector2.zero);
            // No variable named "missing" is ever set, so the loop has nothing to iterate.
            foreachBlock.Collection.Value = "missing";
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, scene);
            graph.AddLink(scene, foreachBlock);
            graph.AddLink(foreachBlock, foreachBlock.Outputs[0].ID.Value, end, end.FirstInputID);
            _harness.Write(project);
            string error = null;

            _harness.Launch();
            // The handler is attached once ScenarioMain exists, since it hooks that instance's
            // OnLocalizedVarError; the graph reaches the foreach only after the scene.
            Assert.True(_harness.RunUntil(() => _harness.Main != null));
            _harness.Main.OnLocalizedVarError += (sender, data, textKey) => error = textKey;
            Assert.True(_harness.RunUntil(() => _harness.Ended));

            Assert.Equal("Collection_NotFound", error);
        }

        [Fact]
        public void WebRequest_SendsItsDataAndKeepsTheAnswerThenTheGraphGoesOn()
        {
            using var listener = new HttpListener();
            // The listener binds to a port the system just reported free.
            int port = FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string query = null;
            // BeginGetContext serves a single request: the callback records the query and answers
            // "hello " followed by the who value.
            listener.BeginGetContext(result =>
            {
                var context = listener.EndGetContext(result);
                query = context.Request.Url.Query;
                var body = Encoding.UTF8.GetBytes("hello " + context.Request.QueryString["who"]);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            var scenario = _harness.NewScenario(out var project);
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var request = graph.AddBlock<WebRequestBlock>(Vector2.zero);
            request.URL.Value = "http://127.0.0.1:" + port + "/greet";
            var who = DataObject.Create<WebRequestKeyValuePair>();
            who.Key.Value = "who";
            who.Value.Value = "Ann";
            // The GET pair who=Ann is expected on the wire as the query "?who=Ann".
            request.GetData.Add(who);
            request.ResultVar.Value = "answer";
            var log = graph.AddBlock<LogBlock>(Vector2.zero);
            var wrongWay = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(wrongWay, "wrong", "1");
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, request);
            // Output 0 is the success way, through the log block; output 1 sets "wrong", which
            // must stay unset.
            graph.AddLink(request, request.Outputs[0].ID.Value, log, log.FirstInputID);
            graph.AddLink(request, request.Outputs[1].ID.Value, wrongWay, wrongWay.FirstInputID);
            graph.AddLink(log, end);
            _harness.Write(project);

            // The request runs on the clock: frames keep its pace.
            FrameLoop.PaceToRealTime = true;
            // Real-time pacing stays on until the harness's Dispose turns it off.
            _harness.Play();

            Assert.True(_harness.Ended);
            Assert.Equal("?who=Ann", query);
            Assert.True(_harness.Main.VariablesManager.TryGetValue("answer", out object answer));
            Assert.Equal("hello Ann", answer);
            Assert.False(_harness.Main.VariablesManager.TryGetValue("wrong", out _));
        }

        [Fact]
        public void WebRequest_WithNoServer_TakesTheErrorOutputAndKeepsTheError()
        {
            var scenario = _harness.NewScenario(out var project);
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var request = graph.AddBlock<WebRequestBlock>(Vector2.zero);
            // FreePort released this port and no listener is started on it, so the request is
            // expected to take output 1, setting "failed" before the end.
            request.URL.Value = "http://127.0.0.1:" + FreePort() + "/greet";
            request.ResultVar.Value = "answer";
            var failed = graph.AddBlock<SetVarBlock>(Vector2.zero);
            Set(failed, "failed", "1");
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, request);
            graph.AddLink(request, request.Outputs[0].ID.Value, end, end.FirstInputID);
            graph.AddLink(request, request.Outputs[1].ID.Value, failed, failed.FirstInputID);
            graph.AddLink(failed, end);
            _harness.Write(project);

            FrameLoop.PaceToRealTime = true;
            _harness.Play();

            Assert.True(_harness.Ended);
            Assert.True(_harness.Main.VariablesManager.TryGetValue("failed", out _));
            Assert.True(_harness.Main.VariablesManager.TryGetValue("answer", out object answer));
            // The error text kept in "answer" is expected to span more than one line.
            Assert.Contains(Environment.NewLine, (string)answer);
        }

        private static int FreePort()
        {
            // Port 0 asks the system for any free loopback port, read back once the listener has
            // started, then released.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Clicks the button a block UI holds in the serialized field of that name, as its user does.
        /// </summary>
        private static void Click(Component ui, string buttonField)
        {
            // transform.Find with a plain name looks among direct children, so the button must be
            // a child object named like the field.
            ui.transform.Find(buttonField).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// The scenario's graph made start, one scene, end; gives the scene's graph and its start block.
        /// </summary>
        private Graph NewSceneGraph(Scenario scenario, out Block sceneStart)
        {
            var graph = scenario.Graph;
            var start = graph.AddBlock<ScenarioStartBlock>(Vector2.zero);
            var scene = _harness.AddScene(graph);
            var end = graph.AddBlock<ScenarioEndBlock>(Vector2.zero);
            graph.AddLink(start, scene);
            graph.AddLink(scene, end);
            // sceneStart is the start block of the scene's own graph, where the tests link their
            // blocks.
            sceneStart = scene.Scene.StartBlock;
            return scene.Scene.Graph;
        }

        /// <summary>
        /// Output i of the block sets "branch" to i, then ends the scene.
        /// </summary>
        private static void AddBranches(Graph sceneGraph, Block block)
        {
            for (var i = 0; i < block.Outputs.Count; i++)
            {
                var branch = sceneGraph.AddBlock<SetVarBlock>(Vector2.zero);
                // Output i sets "branch" to the expression i, such as "1", and every branch ends
                // at the scene graph's root SceneEndBlock.
                Set(branch, "branch", i.ToString());
                sceneGraph.AddLink(block, block.Outputs[i].ID.Value, branch, branch.FirstInputID);
                sceneGraph.AddLink(branch, sceneGraph.GetRootBlock<SceneEndBlock>());
            }
        }

        /// <summary>
        /// A new SetVar block holds one empty setter: it becomes name = expression.
        /// </summary>
        private static void Set(SetVarBlock block, string name, string expression)
        {
            // Only the first setter is overwritten; any others are left as they are.
            block.VarSetters[0].VariableName.Value = name;
            block.VarSetters[0].Expression.Value = expression;
        }
    }
}
