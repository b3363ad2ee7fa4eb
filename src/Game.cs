/*
 * Owns the grid of cells for one round. The constructor builds every Cell, lays nMines at random
 * and bumps the count of each mine's neighbours. After each click a Cell calls UpdateGame, which
 * starts the clock on the first reveal, opens empty regions by flood fill, recounts revealed cells
 * and flags, and decides whether the round is lost, won or aborted. Results go out through Action
 * callbacks that may be null, and only AddToLog is set by the constructor.
 */
using System;
using System.Windows.Forms;

namespace LP_MineSweeper
{
    public class Game
    {
        private readonly int nRows, nCols;

        private readonly int nMines;

        private Cell[,] board;
        private readonly Random rg = new Random();
        private DateTime startTime;
        /// <summary>
        /// Stays null until the first reveal, so its presence tells UpdateGame whether the clock
        /// has already started.
        /// </summary>
        private Timer timer = null;
        private string status;
        /// <summary>
        /// Once Abort sets this it stays set, so every later UpdateGame reports the abort before
        /// checking for a loss or a win.
        /// </summary>
        private bool aborted;

        public bool revealAllMines = false;
        private void log(string text) { if (AddToLog != null) AddToLog(text); }

        public Action<string> 		AddToLog;
        public Action<double>			ShowTime;
        public Action<string> 		ShowStatus;
        public Action<int> 		    ShowHiddenMineCount;
        public Action<string>     PlaySound;

        /// <summary>
        /// Mines are placed here before any click, so the first revealed cell may itself be a mine.
        /// </summary>
        public Game(Action<string> addToLog, int nRows, int nCols, int nMines)
        {
            AddToLog = addToLog;
            this.nRows = nRows;
            this.nCols = nCols;
            this.nMines = nMines;

            createAllCells();
            placeRandomMines();
            status = "Awaiting first click";
        }

        /// <summary>
        /// Stops only the clock and leaves status and the cells untouched.
        /// </summary>
        public void Stop()
        {
          if (timer != null) 
            timer.Stop();
        }

        private void createAllCells()
        {
            board = new Cell[nRows, nCols];
            for (int row = 0; row < nRows; ++row)
                for (int col = 0; col < nCols; ++col)
                {
                    board[row, col] = new Cell(this, row, col);
                }
        }

        private void placeRandomMines()
        {
            // count falls only when a new mine is placed, and a draw that hits an existing mine
            // repeats. nMines must therefore not exceed nRows*nCols, or the loop cannot finish.
            for (int count = nMines; count > 0; )
            {
                int row = rg.Next(nRows);
                int col = rg.Next(nCols);
                Cell cell = board[row, col];
                if (cell.IsMine)
                    continue;
                cell.IsMine = true;
                --count;
                log("createMines: " + cell);

                // Adds one to each in-grid neighbour and skips the mine itself. A mine at corner
                // (0,0) raises only (0,1), (1,0) and (1,1).
                for (int r = row - 1; r <= row + 1; ++r)
                    if (r >= 0 && r < nRows)
                        for (int c = col - 1; c <= col + 1; ++c)
                            if (c >= 0 && c < nCols && (r != row || c != col))
                                board[r, c].IncrementDangerLevel();
            }
        }

        public Cell GetCell(int row, int col)
        {
            return board[row, col];
        }

        public void UpdateGame(Cell cell)
        {
            // Only a reveal passes a cell, so flagging never starts the clock.
            if (cell != null)
                if (timer == null) // om detta är vårt första klickt, starta timern
                {
                    startTime = DateTime.Now;
                    timer = new Timer();		// precis innan vi startar uret ...
                    timer.Interval = 50; 	// ... med millisekunders intervall
                    timer.Tick += new EventHandler(timerTick);   // ange vad som ska hända vid varje uppdatering
                    timer.Start();
                }

            if (cell != null && cell.IsMine)
                PlaySound?.Invoke("explosion");

            // Runs on every update, including flag changes and aborts. In those cases it opens
            // nothing new, because the previous call already ran until nothing changed.
            floodFill();

            int totalCellsRevealed = 0;
            int minesRevealed		= 0;
            int flagCount      	    = 0;
            // The whole board is recounted each time instead of keeping running totals, so flags
            // that flood fill cleared are reflected at once.
            for (int row = 0; row < nRows; ++row)
                for (int col = 0; col < nCols; ++col)
                {
                    cell = board[row, col];
                    if (cell.IsRevealed)
                    {
                        ++totalCellsRevealed;
                        if (cell.IsMine)
                            ++minesRevealed;
                    }
                    if (cell.IsFlagged)
                        ++flagCount;
                }

            ShowHiddenMineCount?.Invoke(nMines - flagCount);

            // A null status means the round goes on. The win test counts every non-mine cell: a
            // 9-by-9 board with 10 mines needs 71 revealed cells.
            status = null;
            if (aborted)
                status = "Game aborted";
            else if (minesRevealed != 0)
                status = "Bad luck";
            else if (totalCellsRevealed + nMines == nRows * nCols)
                status = "Congratulations";

            // Stopping the timer freezes the last shown time, and ShowStatus is called only for a
            // finished or aborted round.
            if (status != null)
                {
                  if (timer != null) 
                    timer.Stop();
                  if (ShowStatus != null) 
                    ShowStatus(status);
                }
        }

        private void timerTick(object sender, EventArgs e)
        {
            // Reports elapsed seconds since the first reveal. With the 50 ms interval this fires
            // about twenty times a second on the UI thread.
            ShowTime?.Invoke((DateTime.Now - startTime).TotalSeconds);
        }

        // Om en cell är nybliven avslöjad: ge dess tomma grannar till före detsamma
        // som anger att dessa också är avslöjade och så vidare (så länge det behövs).
        private void floodFill()
        {
            // Repeats full scans until a scan reveals nothing. A zero cell opened during a scan is
            // handled in the same scan if it lies later in row order, otherwise in the next one.
            // The loop ends because cells are only ever revealed, never hidden.
            bool revealedMore = true;
            for (int i = 1; revealedMore; ++i)
            {
                log("floodFill iter=" + i);
                revealedMore = false;
                for (int row = 0; row < nRows; ++row)
                    for (int col = 0; col < nCols; ++col)
                    {
                        Cell knownToBeSafe = board[row, col];
                        if (!knownToBeSafe.IsKnownToBeSafe)
                            continue;
                        for (int r = row - 1; r <= row + 1; ++r)
                            if (r >= 0 && r < nRows)
                                for (int c = col - 1; c <= col + 1; ++c)
                                    if (c >= 0 && c < nCols && (r != row || c != col))
                                    {
                                        // A zero-danger cell has no mine neighbours, so Reveal
                                        // here never uncovers a mine. It also clears any flag on
                                        // the neighbour.
                                        Cell safeNeighbour = board[r, c];
                                        if (!safeNeighbour.IsRevealed)
                                        {
                                            safeNeighbour.Reveal();
                                            revealedMore = true;
                                        }
                                    }
                    }
            }
        }

        /// <summary>
        /// With giveAwayAllMines set, each mine first gets a red border. UpdateGame(null) then
        /// stops the clock and reports "Game aborted".
        /// </summary>
        public void Abort(bool giveAwayAllMines)
        {
            log("Game.Abort");
            aborted = true;

            if (giveAwayAllMines)
            {
                for (int row = 0; row < nRows; ++row)
                    for (int col = 0; col < nCols; ++col)
                    {
                        Cell cell = board[row, col];
                        if (cell.IsMine)
                            cell.GiveAway();
                    }
            }

            UpdateGame(null);
        }
    }
}
