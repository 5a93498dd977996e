/*
 * Static helpers that keep per-skill score entries in step with the project's skill list. Score
 * lists are ListData of dictionaries holding "ID" and "Score". The Check methods rebuild a list in
 * project skill order whenever the IDs or their order differ, reusing matching entries and
 * creating zero-score ones for new skills. ChangeScenarioBlocksScores walks a scenario graph,
 * including nested group graphs, to add or remove one skill's entry in every score block.
 */
using UnityEngine;
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class ScoreData
	{
		/// <summary>
		/// Sums "Score" over entries whose ID matches a scenario skill evaluation marked Used.
		/// Unknown or unused skills, and entries without an int Score, add 0. For example, A=3 and
		/// B=5 with only A used give 3.
		/// </summary>
		public static int GetScoreSum(Scenario scenario, ListData scores)
		{
			var score = 0;
			foreach (DictionaryData scoreData in scores)
			{
				var skillEval = scenario.SkillEvals.Find((SkillEvaluationInfo s) => s.SkillID.Value == scoreData.GetString("ID"));
				if (skillEval != null && skillEval.Used.Value)
				{
					scoreData.TryGetInt("Score", out var scoreValue);
					var skillScore = scoreValue != null ? scoreValue.Value : 0;
					score += skillScore;
				}
			}
			return score;
		}


		public static void CheckScenarioSkills(Scenario scenario)
		{
			// The scenario list counts as current only when its length matches and each index
			// holds the same skill ID as the project; a mere reorder still triggers a rebuild.
			var sameSkillIds = true;
			var skills = scenario.Project.Skills;
			if (scenario.SkillEvals.Count == skills.Count)
			{
				for (var i = 0; i < skills.Count; i++)
				{
					if (scenario.SkillEvals[i].SkillID.Value != skills[i].ID.Value)
					{
						sameSkillIds = false;
						break;
					}
				}
			}
			else
			{
				sameSkillIds = false;
			}

			if (!sameSkillIds) //Project skills changed, so I change the scenario ones
			{
				// Old evaluations are copied before the clear so matching ones can be reused with
				// their current settings. Skills no longer in the project are dropped.
				var oldSkills = scenario.SkillEvals.Clone();
				scenario.SkillEvals.Clear();
				foreach (var skill in skills)
				{
					SkillEvaluationInfo skillScore = null;
					foreach (var oldSkillScore in oldSkills)
					{
						if (oldSkillScore.SkillID.Value == skill.ID.Value)
						{
							skillScore = oldSkillScore;
							break;
						}
					}
					if (skillScore == null)
					{
						skillScore = new SkillEvaluationInfo();
						skillScore.Create(null);
						skillScore.SkillID.Value = skill.ID.Value;
					}
					scenario.SkillEvals.Add(skillScore);
				}
			}
		}

		public static void CheckScoreList(ListData scoreData)
		{
			CheckScoreList(scoreData, PersistentSingleton<VTSEngine>.Instance.Project);
		}

		public static void CheckScoreList(ListData scoreData, Project project)
		{
			// Without a project, the list is left unchanged.
			if (project == null)
				return;
			
			var sameSkillIds = false;
			var skills = project.Skills;
			if (scoreData.Count == skills.Count)
			{
				sameSkillIds = true;
				for (var i = 0; i < skills.Count; i++)
				{
					// Entries are cast to DictionaryData, so the list is expected to hold
					// dictionaries only.
					if (((DictionaryData)scoreData[i]).GetString("ID") != skills[i].ID.Value)
					{
						sameSkillIds = false;
						break;
					}
				}	
			}

			if (!sameSkillIds) //Project skills changed, so I change the scenario ones
			{
				// The old entries are cloned before the clear so they can be matched by "ID" and
				// reused; entries for skills no longer in the project are dropped.
				var oldList = (ListData)scoreData.Clone();
				scoreData.Clear();
				foreach (var skill in skills)
				{
					DictionaryData skillEvaluation = null;
					foreach (DictionaryData oldskillState in oldList)
					{
						if (oldskillState.GetString("ID") == skill.ID.Value)
						{
							skillEvaluation = oldskillState;
							break;
						}
					}
					if (skillEvaluation == null)
					{
						skillEvaluation = new DictionaryData();
						skillEvaluation.Add("ID", skill.ID.Value);
						skillEvaluation.Add("Score", 0);
					}
					scoreData.Add(skillEvaluation);
				}
			}
		}

		public static void ChangeScenarioBlocksScores(Scenario scenario, string skillId, bool add)
		{
			var scoreLists = new List<ListData>();
			// Collects every score list in the scenario graph, including nested group graphs.
			GetGraphBlockScores(scenario.Graph, skillId, add, scoreLists);
			//Add or remove score data to scenario blocks
			if (add)
			{
				// Appends a zero-score entry to each list without checking whether that skill ID
				// is already present.
				foreach (var scoreList in scoreLists)
				{
					var skillScore = new DictionaryData();
					skillScore.Add("ID", skillId);
					skillScore.Add("Score", 0);
					scoreList.Add(skillScore);
				}
			}
			else //remove
			{
				foreach (var scoreList in scoreLists)
				{
					for (var i = 0; i < scoreList.Count; i++)
					{
						// Removes only the first entry with that ID in each list, then moves on to
						// the next list.
						if (((DictionaryData)scoreList[i]).GetString("ID") == skillId)
						{
							scoreList.RemoveAt(i);
							break;
						}
					}
				}
			}
		}

		private static void GetGraphBlockScores(Graph graph, string skillId, bool add, List<ListData> scoreLists)
		{
			// Recurses into each group block's inner graph, so score blocks at any nesting depth
			// add their lists to the shared collection.
			foreach (var block in graph.Blocks)
			{
				if (block is IScoreBlock scoreBlock)
				{
					scoreBlock.GetScoreLists(scoreLists, false);
				}
				if (block is IGroupBlock groupBlock)
				{
					GetGraphBlockScores(groupBlock.Graph, skillId, add, scoreLists);
				}
			}
		}
	}
}
