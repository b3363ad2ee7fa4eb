/*
 * Builds the minesweeper window. A mine-count display and a clock sit on top with a status label
 * between them, a square board panel sits below, and a row of controls sits under the board. The
 * constructor lays everything out from the margin and board size, wires the handlers and then
 * calls newGame. newGame stops any current Game, disposes the cells on the panel, creates a fresh
 * Game and places its cells on the panel. The Game reports back through delegates for time,
 * hidden-mine count, status and sound, which the form points at its own controls. The form keeps
 * only the current Game, and every handler acts on that one.
 */
using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using SevenSegment;

namespace LP_MineSweeper
{
    public class MainForm : Form
    {
        public const int NRows = 9, NCols = 9, NMines = 10;
        /// <summary>
        /// boardSize is NCols cells wide and sets both the width and the height of the panel, so
        /// the layout stays square only while NRows equals NCols.
        /// </summary>
        private const int margin = 10, boardSize = NCols * Cell.CellSize;

        /// <summary>
        /// Replaced by each newGame call; the handlers below always use whichever Game is current.
        /// </summary>
        public Game game;
        public readonly Panel boardPanel = new Panel();
        public readonly SevenSegmentDisplay hiddenMineCountDisplay = new SevenSegmentDisplay();
        public readonly SevenSegmentDisplay timeDisplay = new SevenSegmentDisplay();
        public readonly Label statusLabel = new Label();
        public readonly Button newGameButton = new Button();
        public readonly CheckBox revealAllMinesCheckBox = new CheckBox();
        public readonly Button abortButton = new Button();

        static MainForm()
        {
            // The Bitmap(Type, string) constructor looks the image up in Cell's assembly, under
            // Cell's namespace followed by the given name.
            Cell.BitmapMine = new Bitmap(typeof(Cell), "Resources.mine.png");
            Cell.BitmapFlag = new Bitmap(typeof(Cell), "Resources.flag.png");
        }

        public MainForm()
        {
            Text = "LP_MineSweeper";
            // The height adds five margins, the 40-pixel display row, the board and the 28-pixel
            // button row.
            ClientSize = new Size(boardSize + 2 * margin, boardSize + 5 * margin + 40 + 28);

            hiddenMineCountDisplay.SetBounds(margin, margin, 80, 40);
            // Right-aligns the clock with the board's right edge.
            timeDisplay.SetBounds(margin + boardSize - 80, margin, 80, 40);
            foreach (SevenSegmentDisplay display in new[] { hiddenMineCountDisplay, timeDisplay })
            {
                display.BackColor = Color.Black;
                display.ForeColor = Color.Red;
            }
            // Leaves a 10-pixel gap between the label and each 80-pixel display.
            statusLabel.SetBounds(margin + 90, margin, boardSize - 180, 40);
            statusLabel.TextAlign = ContentAlignment.MiddleCenter;
            boardPanel.SetBounds(margin, 2 * margin + 40, boardSize, boardSize);

            int buttonTop = 3 * margin + 40 + boardSize;
            newGameButton.SetBounds(margin, buttonTop, 90, 28);
            newGameButton.Text = "New game";
            newGameButton.Click += new EventHandler(newGameButton_Click);
            revealAllMinesCheckBox.SetBounds(margin + 110, buttonTop, 150, 28);
            revealAllMinesCheckBox.Text = "Reveal all mines";
            revealAllMinesCheckBox.CheckedChanged += new EventHandler(revealAllMinesCheckBox_CheckedChanged);
            abortButton.SetBounds(margin + boardSize - 90, buttonTop, 90, 28);
            abortButton.Text = "Abort";
            abortButton.Click += new EventHandler(abortButton_Click);

            Controls.AddRange(new Control[] { hiddenMineCountDisplay, statusLabel, timeDisplay, boardPanel,
                                              newGameButton, revealAllMinesCheckBox, abortButton });
            FormClosed += new FormClosedEventHandler(mainForm_FormClosed);
            // This runs last, so every control the game's delegates write to already exists.
            newGame();
        }

        private void newGame()
        {
            // game is null only on the first call, which comes from the constructor.
            if (game != null)
                game.Stop();
            // Disposing a cell also takes it off the board panel.
            while (boardPanel.Controls.Count > 0)
                boardPanel.Controls[0].Dispose();

            // Console.WriteLine is the game's log sink; the tests read the console to check it.
            game = new Game(Console.WriteLine, NRows, NCols, NMines);
            // The cast truncates, so 1.7 seconds shows as "1".
            game.ShowTime = seconds => timeDisplay.Text = ((int)seconds).ToString();
            game.ShowHiddenMineCount = count => hiddenMineCountDisplay.Text = count.ToString();
            game.ShowStatus = status => statusLabel.Text = status;
            game.PlaySound = playSound;
            // Copies the checkbox state, so a new game keeps the player's choice.
            game.revealAllMines = revealAllMinesCheckBox.Checked;

            for (int row = 0; row < NRows; ++row)
                for (int col = 0; col < NCols; ++col)
                {
                    Cell cell = game.GetCell(row, col);
                    // Cell (row, col) goes to x = col * CellSize and y = row * CellSize, so (3, 2)
                    // lands at (2 * CellSize, 3 * CellSize).
                    cell.Location = new Point(col * Cell.CellSize, row * Cell.CellSize);
                    boardPanel.Controls.Add(cell);
                }

            // Resets the displays here rather than leaving the previous game's values on screen.
            hiddenMineCountDisplay.Text = NMines.ToString();
            timeDisplay.Text = "0";
            statusLabel.Text = "";
        }

        /// <summary>
        /// Loads Resources.&lt;name&gt;.wav from MainForm's namespace, so "explosion" plays
        /// Resources.explosion.wav.
        /// </summary>
        private void playSound(string name)
        {
            // Play, not PlaySync, which never returns where there is no sound device.
            new SoundPlayer(typeof(MainForm).Assembly.GetManifestResourceStream(typeof(MainForm), "Resources." + name + ".wav")).Play();
        }

        private void newGameButton_Click(object sender, EventArgs e)
        {
            newGame();
        }

        private void revealAllMinesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Applies the change to the running game as well, not only to the next one.
            game.revealAllMines = revealAllMinesCheckBox.Checked;
        }

        private void abortButton_Click(object sender, EventArgs e)
        {
            // Abort receives the current checkbox state.
            game.Abort(game.revealAllMines);
        }

        private void mainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the current game once the window has closed.
            game.Stop();
        }
    }
}
