/*
 * Each mine-field square is a Windows Forms button that holds its own mine, flag and
 * neighbouring-mine count. The owning Game raises the count through IncrementDangerLevel while
 * laying mines. After each click the cell calls back into Game.UpdateGame so the game can flood
 * fill and recount. The bitmaps and colours are static, so one assignment serves every cell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LP_MineSweeper
{
    public class Cell : Button
    {
        public static Color neutralColor = SystemColors.Control;
        public static Bitmap BitmapMine;
        public static Bitmap BitmapFlag;

        public const int CellSize = 42;

        /// <summary>
        /// Indexed by dangerLevel, which runs from 0 to 8 because a cell has at most eight
        /// neighbours. Entry 0 is never visible, since a zero count shows no text.
        /// </summary>
        private static readonly Color[] textColors =
        {
            Color.White,
            Color.Blue,
            Color.Green,
            Color.Red,
            Color.Magenta,
            Color.Blue,			// 5..8
            Color.Green,
            Color.Red,
            Color.Magenta,
        };

        private static readonly Font font = new Font("Verdana", 14, FontStyle.Bold);

        private readonly Game game;
        private readonly int row;
        private readonly int col;
        /// <summary>
        /// Number of mines among the surrounding cells, counted by Game while it places mines.
        /// </summary>
        private int dangerLevel = 0;
        /// <summary>
        /// Set by GiveAway and read only by the paint handler, which then draws the raised border
        /// in red.
        /// </summary>
        private bool givenAway;

        public bool IsRevealed { set; get; }
        public bool IsMine { set; get; }
        public bool IsFlagged { set; get; }
        /// <summary>
        /// A revealed safe cell with no neighbouring mines; flood fill opens every neighbour of
        /// such a cell.
        /// </summary>
        public bool IsKnownToBeSafe => dangerLevel == 0 && IsRevealed && !IsMine;

        public Cell(Game game, int row, int col)
        {
            this.game = game;
            this.row = row;
            this.col = col;

            Width = CellSize;
            Height = CellSize;
            Font = font;
            BackgroundImageLayout = ImageLayout.Center;

            // The handler hangs on MouseDown rather than Click because Button turns only left
            // presses into Click, and right presses must arrive here too.
            MouseDown += new MouseEventHandler(button_Click);
            Paint += new PaintEventHandler(button_Paint);
        }

        private void log(string text) { if (game.AddToLog != null) game.AddToLog(text); }

        public void IncrementDangerLevel()
        {
            ++dangerLevel;
        }

        public override string ToString()
        {
            string s = "cell[" + row + "," + col + "]";
            if (IsMine) s += " = mine";
            return s;
        }

        public void button_Click(object sender, EventArgs e)
        {
            log("Click " + this);
            // Reads the global button state rather than the event arguments. A right press toggles
            // a flag and any other button reveals.
            if (Control.MouseButtons == MouseButtons.Right)
            {
                if (!IsRevealed)
                {
                    IsFlagged = !IsFlagged;
                    BackgroundImage = IsFlagged ? BitmapFlag : null;
                    ForeColor = Color.Black;
                    // Passing null refreshes the hidden-mine count without starting the clock or
                    // playing a sound.
                    game.UpdateGame(null);
                }
            }
            else
            {
                if (!IsRevealed)
                {
                    Reveal();
                    game.UpdateGame(this);
                }
            }
        }

        public void Reveal()
        {
            IsRevealed = true;
            // Clearing the flag matters because Game recounts flags over all cells for the
            // hidden-mine total, and flood fill may reveal a flagged cell.
            IsFlagged = false;
            // A new delegate for the same method on the same instance compares equal, so this
            // detaches the constructor's handler and later presses on a revealed cell do nothing.
            MouseDown -= new MouseEventHandler(button_Click);

            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            if (IsMine)
            {
                BackColor = Color.Red;
                BackgroundImage = BitmapMine;
                Text = "";
            }
            else
            {
                BackColor = neutralColor;
                ForeColor = textColors[dangerLevel];
                BackgroundImage = null;
                Text = dangerLevel == 0 ? "" : dangerLevel.ToString();
            }
            // Matching the hover colour to the background keeps the flat cell from lighting up
            // under the mouse.
            FlatAppearance.MouseOverBackColor = BackColor;
        }

        public void GiveAway()
        {
            // Non-mine cells are left unchanged, so callers may call this on every cell.
            if (IsMine)
            {
                givenAway = true;
                Invalidate();		// för att ge grafisk feedback
            }
        }

        // Denna rutin anropas för GUI-komponenten om och när Invalidate() anropas
        private void button_Paint(object sender, PaintEventArgs e)
        {
            if (!IsRevealed)         // andra färger (och bilder) behöver vi inte rita
            {
                // Draws a 3-pixel outset border on all four sides so hidden cells look raised. Red
                // marks a mine that an abort gave away.
                int thickness = 3;
                Color color = SystemColors.ControlLightLight;
                if (givenAway && IsMine)
                    color = Color.Red;
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
                                        color, thickness, ButtonBorderStyle.Outset,
                                        color, thickness, ButtonBorderStyle.Outset,
                                        color, thickness, ButtonBorderStyle.Outset,
                                        color, thickness, ButtonBorderStyle.Outset);
            }
        }
    }
}
