/*
 * The text diff that DiffChecker and the main panel run, with operations in the add-in's own
 * Operations enum; the work is handed on to the DiffMatchPatch package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvenix.Utils;
using Engine = DiffMatchPatch;

namespace Belvenix.Models
{
    public class Diff
    {
        public Operations operation;
        public string text;

        public Diff(Operations operation, string text) { this.operation = operation; this.text = text; }
    }

    public class diff_match_patch
    {
        readonly Engine.diff_match_patch engine = new Engine.diff_match_patch();

        static Diff From(Engine.Diff d) => new Diff((Operations)Enum.Parse(typeof(Operations), d.operation.ToString()), d.text);
        static Engine.Diff To(Diff d) => new Engine.Diff((Engine.Operation)Enum.Parse(typeof(Engine.Operation), d.operation.ToString()), d.text);

        public List<Diff> diff_main(string text1, string text2) => engine.diff_main(text1, text2).Select(From).ToList();

        public void diff_cleanupEfficiency(List<Diff> diffs) => Cleanup(diffs, engine.diff_cleanupEfficiency);

        public void diff_cleanupSemantic(List<Diff> diffs) => Cleanup(diffs, engine.diff_cleanupSemantic);

        /// <summary>The place in the second text that a place in the first text moved to.</summary>
        public int diff_xIndex(List<Diff> diffs, int loc) => engine.diff_xIndex(diffs.Select(To).ToList(), loc);

        static void Cleanup(List<Diff> diffs, Action<List<Engine.Diff>> cleanup)
        {
            var engineDiffs = diffs.Select(To).ToList();
            cleanup(engineDiffs);
            diffs.Clear();
            diffs.AddRange(engineDiffs.Select(From));
        }
    }
}
