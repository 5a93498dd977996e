/*
 * Arranges the menu choices in rows through normalized anchors. GetDistribution sets how many
 * choices go in each row. Each choice fills a cell of 5 units with a 1-unit gap between cells.
 * Rows shorter than the widest one are shifted right, and the container's aspect ratio is set to
 * the grid's unit width over its unit height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenu_Grid : UIMenu
    {
        //---------------------------------------------------------------------

        protected override void OnInit()
        {
            base.OnInit();

            int[] choicesDist = GetDistribution();

            int maxColumns = 0;
            foreach (int dist in choicesDist)
            {
                if (dist > maxColumns)
                {
                    maxColumns = dist;
                }
            }

            // n cells plus n-1 gaps span 6n-1 units. For example, 3 columns give 17 units, so
            // choiceW is 5/17 and columnW is 1/17.
            int choicesColumns = maxColumns * 6 - 1;
            int choicesRows = choicesDist.Length * 6 - 1;

            float columnW = 1f / choicesColumns;
            float rowH = 1f / choicesRows;
            float choiceW = 5f / choicesColumns;
            float choiceH = 5f / choicesRows;
            // Half a cell plus half a gap is the shift that centres a row with one item fewer.
            // Example: a 4-wide grid spans 23 units and a row of 3 spans 17, so the shift is 3
            // units. Every shorter row gets this same shift.
            float centerX = (choiceW / 2) + columnW / 2;

            //---

            int choiceIndex = 0;
            int row = 0;
            foreach (int columnsNumber in choicesDist)
            {
                for (int column = 0; column < columnsNumber; ++column)
                {
                    RectTransform choiceRT = Choices[choiceIndex].GetComponent<RectTransform>();

                    // Rows are laid from the top, so the bottom edge of row 0 sits at 1 - choiceH.
                    Vector2 pos = new Vector2(column * (choiceW + columnW), 1f - (row + 1) * choiceH - row * rowH);
                    if (columnsNumber < maxColumns)
                    {
                        pos.x += centerX;
                    }

                    choiceRT.anchorMin = pos;
                    choiceRT.anchorMax = new Vector2(pos.x + choiceW, pos.y + choiceH);
                    // Zero offsets make each rectangle fill exactly the area between its anchors.
                    choiceRT.offsetMin = Vector2.zero;
                    choiceRT.offsetMax = Vector2.zero;

                    // next
                    ++choiceIndex;
                }
                ++row;
            }

            // Size
            _choicesContainer.GetComponent<AspectRatioFitter>().aspectRatio = ((float)choicesColumns) / choicesRows;
        }

        /// <summary>
        /// Counts from 1 to 12 use fixed layouts. Larger counts fill rows of round(√n) and put the
        /// remainder last. Example: 13 gives columns 4, three full rows with 12 placed, then
        /// {4,4,4,1}. 16 gives {4,4,4,4}.
        /// </summary>
        private int[] GetDistribution()
        {
            int n = Choices.Count;
            switch (n)
            {
                case 1: return new int[] { 1 };
                case 2: return new int[] { 2 };
                case 3: return new int[] { 3 };
                case 4: return new int[] { 2, 2 };
                case 5: return new int[] { 2, 3 };
                case 6: return new int[] { 3, 3 };
                case 7: return new int[] { 3, 4 };
                case 8: return new int[] { 4, 4 };
                case 9: return new int[] { 3, 3, 3 };
                case 10: return new int[] { 3, 4, 3 };
                case 11: return new int[] { 4, 3, 4 };
                case 12: return new int[] { 4, 4, 4 };

                default:
                    int columns = Mathf.RoundToInt(Mathf.Sqrt(n));

                    List<int> distribution = new List<int>();
                    int placed = 0;
                    for (; placed < n - columns; placed += columns)
                    {
                        distribution.Add(columns);
                    }
                    if (placed < n)
                    {
                        distribution.Add(n - placed);
                    }

                    return distribution.ToArray();
            }
        }
    }
}
