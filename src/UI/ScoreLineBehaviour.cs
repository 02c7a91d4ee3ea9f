/*
 * Write-only view of one leaderboard line: each setter formats straight into its Text and nothing
 * is stored. Highlighted gives all three texts the same color.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ScoreLineBehaviour : MonoBehaviour
    {
        public Text PositionText;

        public Text NameText;

        public Text ScoreText;

        public Color NormalColor;

        public Color HighlightColor;

        public int Position
        {
            set
            {
                // For example, 3 is shown as "3 - ".
                this.PositionText.text = value + " - ";
            }
        }

        public int Score
        {
            set
            {
                // Invariant grouping with no decimals, for example 1234567 becomes "1,234,567".
                this.ScoreText.text = value.ToString("N0", CultureInfo.InvariantCulture);
            }
        }

        public string Name
        {
            set
            {
                this.NameText.text = value;
            }
        }

        public bool Highlighted
        {
            set
            {
                var color = value ? HighlightColor : NormalColor;
                this.PositionText.color = color;
                this.ScoreText.color = color;
                this.NameText.color = color;
            }
        }
    }
}
