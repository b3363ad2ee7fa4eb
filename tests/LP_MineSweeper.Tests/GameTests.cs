/*
 * These xUnit tests drive Game and MainForm on a 9-by-9 board with 10 mines. They choose squares
 * by reading where the mines actually are. A click is simulated by calling a Cell's button_Click.
 * A flag is simulated by toggling IsFlagged and then calling UpdateGame. Game's reporting
 * delegates are replaced with list appenders, so a test can check the exact sequence of statuses,
 * sounds, counts and clock ticks. Clock behaviour is checked by pumping the message loop for a
 * bounded time with pump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Windows Forms expects one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LP_MineSweeper.Tests
{
    public class GameTests
    {
        private const int n = 9, mines = 10;

        /// <summary>
        /// Yields the cells in reading order, row by row.
        /// </summary>
        private static IEnumerable<Cell> cells(Game game) =>
            from row in Enumerable.Range(0, n) from col in Enumerable.Range(0, n) select game.GetCell(row, col);

        /// <summary>
        /// Covers the 3-by-3 block clipped to the board, without the centre, so a corner has 3
        /// neighbours, an edge square 5 and an interior square 8.
        /// </summary>
        private static IEnumerable<Cell> neighbours(Game game, int row, int col) =>
            from r in Enumerable.Range(row - 1, 3) from c in Enumerable.Range(col - 1, 3)
            where r >= 0 && r < n && c >= 0 && c < n && (r != row || c != col) select game.GetCell(r, c);

        private static int minesAround(Game game, int row, int col) => neighbours(game, row, col).Count(cell => cell.IsMine);

        // The last safe square, in reading order, whose neighbour count passes the test, so that a flood
        // from it has to spread back up the board.
        private static (int row, int col) safeSquare(Game game, Func<int, bool> count) =>
            (from row in Enumerable.Range(0, n) from col in Enumerable.Range(0, n)
             where !game.GetCell(row, col).IsMine && count(minesAround(game, row, col)) select (row, col)).Last();

        /// <summary>
        /// Sends a click with a null sender, as the tests never use it.
        /// </summary>
        private static void click(Game game, (int row, int col) square) =>
            game.GetCell(square.row, square.col).button_Click(null, EventArgs.Empty);

        /// <summary>
        /// Toggles the flag directly and then calls UpdateGame, so the game reports the new
        /// hidden-mine count.
        /// </summary>
        private static void flag(Game game, Cell cell)
        {
            cell.IsFlagged = !cell.IsFlagged;
            game.UpdateGame(null);
        }

        /// <summary>
        /// Stops at the time limit or as soon as until holds. With until returning false it simply
        /// waits the full time. DoEvents handles queued window messages on this thread, and the
        /// sleep keeps the loop from spinning.
        /// </summary>
        private static void pump(int milliseconds, Func<bool> until)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds && !until(); )
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void NewWindowShowsNineByNineBoardWithTenMinesCountAndTime()
        {
            using (MainForm form = new MainForm())
            {
                // 81 cells on the panel, and cell (3, 2) placed 2 cells across and 3 cells down.
                Assert.Equal(n * n, form.boardPanel.Controls.Count);
                Assert.Equal(mines, cells(form.game).Count(cell => cell.IsMine));
                Assert.Equal(new Point(2 * Cell.CellSize, 3 * Cell.CellSize), form.game.GetCell(3, 2).Location);
                Assert.Equal("10", form.hiddenMineCountDisplay.Text);
                Assert.Equal("0", form.timeDisplay.Text);
            }
        }

        [Fact]
        public void LeftClickShowsCountInItsColourOrLosesOnAMine()
        {
            // Indexed by the neighbour mine count, 0 to 8.
            Color[] colors = { Color.White, Color.Blue, Color.Green, Color.Red, Color.Magenta, Color.Blue, Color.Green, Color.Red, Color.Magenta };
            var statuses = new List<string>();
            var sounds = new List<string>();
            // A null log sink is accepted here.
            Game game = new Game(null, n, n, mines) { ShowStatus = statuses.Add, PlaySound = sounds.Add };

            // A numbered square does not flood, so exactly one cell should be revealed and there
            // is no status or sound.
            var numbered = safeSquare(game, level => level > 0);
            click(game, numbered);
            Cell cell = game.GetCell(numbered.row, numbered.col);
            int count = minesAround(game, numbered.row, numbered.col);
            Assert.Equal(count.ToString(), cell.Text);
            Assert.Equal(colors[count], cell.ForeColor);
            Assert.Single(cells(game), c => c.IsRevealed);
            Assert.Empty(statuses);
            Assert.Empty(sounds);

            // Clicking a mine must report "Bad luck" once and play "explosion" once.
            cells(game).First(c => c.IsMine).button_Click(null, EventArgs.Empty);
            Assert.Equal(new[] { "Bad luck" }, statuses);
            Assert.Equal(new[] { "explosion" }, sounds);
        }

        [Fact]
        public void EmptySquareOpensItsWholeRegionAndItsBorderOnly()
        {
            Game game = new Game(null, n, n, mines);
            var empty = safeSquare(game, count => count == 0);
            Cell flagged = neighbours(game, empty.row, empty.col).First();
            // A neighbour of an empty square holds no mine, so flagging one checks that the flood
            // opens flagged safe cells too.
            flag(game, flagged);

            click(game, empty);

            Assert.True(flagged.IsRevealed);
            Assert.DoesNotContain(cells(game), cell => cell.IsMine && cell.IsRevealed);
            // Every known-safe cell must have all its neighbours revealed, and every revealed cell
            // except the start must border a known-safe cell.
            for (int row = 0; row < n; ++row)
                for (int col = 0; col < n; ++col)
                {
                    Cell cell = game.GetCell(row, col);
                    bool openedByRegion = neighbours(game, row, col).Any(c => c.IsKnownToBeSafe);
                    if (cell.IsKnownToBeSafe)
                        Assert.All(neighbours(game, row, col), c => Assert.True(c.IsRevealed));
                    if (cell.IsRevealed && (row, col) != empty)
                        Assert.True(openedByRegion, cell + " was opened outside the region");
                }
        }

        [Fact]
        public void FlagLowersHiddenMineCountAndUnflagRaisesItWithoutStartingTheClock()
        {
            var counts = new List<int>();
            var times = new List<double>();
            Game game = new Game(null, n, n, mines) { ShowHiddenMineCount = counts.Add, ShowTime = times.Add };
            Cell cell = game.GetCell(4, 4);

            // Flagging (4,4) and (0,0) and then unflagging (4,4) should report 9, 8, 9. Nothing is
            // revealed, so no tick may arrive during the pump.
            flag(game, cell);
            flag(game, game.GetCell(0, 0));
            flag(game, cell);
            pump(200, () => false);

            Assert.Equal(new[] { 9, 8, 9 }, counts);
            Assert.False(cell.IsRevealed);
            Assert.Empty(times);
        }

        [Fact]
        public void RevealingEverySafeSquareWins()
        {
            var statuses = new List<string>();
            Game game = new Game(null, n, n, mines) { ShowStatus = statuses.Add };

            // The list is taken first, and cells that an earlier flood already opened are skipped;
            // the game must report "Congratulations" once.
            foreach (Cell cell in cells(game).Where(c => !c.IsMine).ToList())
                if (!cell.IsRevealed)
                    cell.button_Click(null, EventArgs.Empty);

            Assert.Equal(new[] { "Congratulations" }, statuses);
        }

        [Fact]
        public void AbortWithoutGivingAwayEndsTheGameAtOnce()
        {
            var statuses = new List<string>();
            var times = new List<double>();
            Game game = new Game(null, n, n, mines) { ShowStatus = statuses.Add, ShowTime = times.Add };
            click(game, safeSquare(game, count => count > 0));
            // Waits up to 2 s for the first tick. ticks must then stay unchanged for 300 ms after
            // Abort(false), and it must be non-zero, which shows the clock did run.
            pump(2000, () => times.Count > 0);

            game.Abort(false);
            int ticks = times.Count;
            pump(300, () => false);

            Assert.Equal(new[] { "Game aborted" }, statuses);
            Assert.Equal(ticks, times.Count);
            Assert.NotEqual(0, ticks);
        }

        [Fact]
        public void ClockRunsFromFirstRevealIntoTheTimeDisplayAndStopsWhenTheGameEnds()
        {
            using (MainForm form = new MainForm())
            {
                click(form.game, safeSquare(form.game, count => count > 0));
                // Waits up to 3 s for the display to reach "1".
                pump(3000, () => form.timeDisplay.Text == "1");
                Assert.Equal("1", form.timeDisplay.Text);

                cells(form.game).First(c => c.IsMine).button_Click(null, EventArgs.Empty);
                int ticks = 0;
                Action<double> showTime = form.game.ShowTime;
                // Wraps ShowTime so that any tick after the loss is counted.
                form.game.ShowTime = seconds => { ++ticks; showTime(seconds); };
                pump(300, () => false);

                Assert.Equal(0, ticks);
            }
        }

        [Fact]
        public void WindowShowsCountAndStatusLogsAndStartsAfreshOrAborts()
        {
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            // Captures the log MainForm's game writes to Console; finally restores the original
            // writer.
            Console.SetOut(log);
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Game first = form.game;
                    Cell mine = cells(first).First(c => c.IsMine);

                    // Flagging a safe cell still lowers the hidden-mine count from 10 to 9.
                    flag(first, cells(first).First(c => !c.IsMine));
                    Assert.Equal("9", form.hiddenMineCountDisplay.Text);
                    mine.button_Click(null, EventArgs.Empty);
                    Assert.Equal("Bad luck", form.statusLabel.Text);
                    Assert.Same(Cell.BitmapMine, mine.BackgroundImage);
                    // playSound loads this resource, so it must exist in the assembly.
                    Assert.NotNull(typeof(MainForm).Assembly.GetManifestResourceStream(typeof(MainForm), "Resources.explosion.wav"));

                    form.newGameButton.PerformClick();
                    Assert.NotSame(first, form.game);
                    // The panel must hold exactly the new game's cells, in the reading order
                    // newGame adds them.
                    Assert.Equal(cells(form.game), form.boardPanel.Controls.Cast<Cell>());
                    Assert.DoesNotContain(cells(form.game), c => c.IsRevealed || c.IsFlagged);
                    Assert.Equal("10", form.hiddenMineCountDisplay.Text);
                    Assert.Equal("", form.statusLabel.Text);

                    form.revealAllMinesCheckBox.Checked = true;
                    // With the box ticked, the abort passes true to the game.
                    form.abortButton.PerformClick();
                    Assert.True(form.game.revealAllMines);
                    Assert.Equal("Game aborted", form.statusLabel.Text);
                }
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Click cell[", log.ToString());
            Assert.Contains("Game.Abort", log.ToString());
        }
    }
}
