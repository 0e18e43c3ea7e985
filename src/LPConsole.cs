/*
 * Runs a linear programming task from the command line. It loads settings, reads the switches,
 * builds a logger, parses the task file with a provider picked by file extension, optionally
 * canonizes the task and hands it to a solving method. All state sits in static fields that the
 * command-line step fills and later steps read. So LoadSettings runs first, and CreateLog must
 * follow ParceCommandLine because the log type and the log file name come from the switches. An
 * LPException from parsing ends the run, while one from solving is printed and the run still shuts
 * the log down.
 */
using System;
using System.Collections;
using System.IO;
using LinProg;
using LinProg.Methods;
using LinProg.Parsing;

namespace LPConsole
{
	internal class LPConsole
	{
		// Служебная информация
		private static EventLogging L = null;
		/// <summary>
		/// Log kind set by switches: 'C' console, 'F' file, 'N' null logger, 'D' debug logger,
		/// which is the default.
		/// </summary>
		private static char LogType = 'D';

		// Средства расчета
		private static AbstractSolvingMethod SM = null;

		// Доп. параметры
		private static bool SetMaxExtrem = false;
		/// <summary>
		/// Cleared by -DNC, which makes Main skip Canonize.
		/// </summary>
		private static bool DoCanonization = true;
		/// <summary>
		/// 0 by default, 1 with -FIB, 2 with -FAB; passed unchanged to the solver's TryFoundBasis.
		/// </summary>
		private static int FindBasis = 0;
		/// <summary>
		/// ModifiedSimplex also means no choice was made: ChooseSolvingMethod then takes the method
		/// stored in the task, so -MDS cannot override the task's own method.
		/// </summary>
		private static MethodType SolvigMethod = MethodType.ModifiedSimplex;

		private static Settings S;
		private static Provider P;
		private static string TaskFileName;
		/// <summary>
		/// Upper-cased extension without the dot, e.g. "MPS"; it selects the provider in Main.
		/// </summary>
		private static string FileExt;
		/// <summary>
		/// Task path without its extension, used as the base of the .repout log file name.
		/// </summary>
		private static string FileName;

		/// <summary>
        ///     Входная точка программы
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
            // Загружаем параметры
			LoadSettings();

            //Параcим ключи командной строки 
			if (!ParceCommandLine(args))
			{
				// Nothing to shut down yet, because the logger is only created after the switches
				// are accepted.
				return;
			}

            //Создаем логер
			CreateLog();

			L.StartLogin();

            // Подгружаем задачу
			TaskType Task = null;

            P = null;

			// PRB and SIM files share one provider; any other extension throws here, before
			// parsing starts.
			switch (FileExt)
			{
				case "PRB":
            				P = new LinProgProvider();
				    break;

	       			case "SIM":
            				P = new LinProgProvider();
				    break;

				case "MPS":
					P = new MPSProvider();
					break;

				case "LP":
					P = new LPProvider();
					break;

				default:
					throw new ParsingException("Unknown file format");
			}

			L.Debug("Parsing task from file: " + TaskFileName.ToUpper());

			try
			{
				if (FileExt == "MPS")
				{
					// The direction from -MAX/-MIN is applied only to MPS files, and it is set
					// before the file is read.
					if (SetMaxExtrem)
						P.WorkExtremalization = ExtDirection.MAXIMUM;
					else
						P.WorkExtremalization = ExtDirection.MINIMUM;
				}

				P.LoadTaskToParcer(TaskFileName);
				Task = (TaskType) P.Analyzer();
				// Runs after Analyzer so the provider can adjust S; the trace checks below read S
				// after this update.
				P.UpdateSettings(ref S);
			}
			catch (LPException ex)
			{
				// A parse failure ends the run here, after printing the error and shutting the log
				// down.
				Console.WriteLine(ex.ToString());
				P = null;
				Task = null;
				L.ShutDown();
				return;
			}
			finally
			{
				P = null;
			}

			// Task is non-null here because every parse failure returns from the catch block.
			L.Debug("Extremalization direction - " + ((Task.eExtremalization == ExtDirection.MAXIMUM) ? "MAX" : "MIN"));

			if (S.Trace.Contains(DebugOptions.TraceParsing))
			{
				L.DumpTaskTable(Task);
			}

			// Введем задачу к канонической форме
			if (DoCanonization)
			{
				// Dimensions are logged before and after Canonize so that any change canonization
				// makes to M and N is visible in the log.
				L.Debug("Task dimensions: " + Task.M + " X " + Task.N);
				Task.Canonize();
				L.Debug("Task canonized");
				L.Debug("Task dimensions: " + Task.M + " X " + Task.N);

				if (S.Trace.Contains(DebugOptions.TraceParsing))
				{
					L.DumpTaskTable(Task);
				}
			}

            // Выбираем метод расчета
			ChooseSolvingMethod(ref Task);

			try
			{
				// A solver error is printed in the catch block, and the run still reaches the log
				// shutdown.
				SM.Solve(ref Task);
				SM.ShowStatistics();
			}
			catch (LPException ex)
			{
				Console.WriteLine(ex.ToString());
			}

			L.ShutDown();

		    // Waits for Enter so the console output stays visible before the program exits.
		    Console.ReadLine();
		}

        /// <summary>
        ///     Разбираем ключи командной строки
        /// </summary>
        private static bool ParceCommandLine(string[] args)
        {
            // Keys are upper case and each argument is upper-cased before lookup, so switches are
            // case-insensitive.
            Hashtable Commands = new Hashtable(26, .5f);

                Commands.Add("-MAX",   0);
                Commands.Add("-MIN",   1);
                Commands.Add("-CON",   2);
                Commands.Add("-NUL",   3);
                Commands.Add("-FILE",  4);
                Commands.Add("-DEBUG", 5);
                Commands.Add("-FIB",   6);
                Commands.Add("-FAB",   7);
                Commands.Add("-SIM",   8);
                Commands.Add("-DLS",   9);
                Commands.Add("-MDS",  10);
                Commands.Add("-INT",  11);
                Commands.Add("-DNC",  12);

            // Проверяем количество аргументов
            if (args.Length < 1)
            {
                PrintHelp();
                return false;
            }

            // Пытаемся открыть файл задачи
            TaskFileName = args[args.GetLength(0) - 1];
            if (!File.Exists(TaskFileName))
            {
                Console.WriteLine("Unable to open file: " + TaskFileName);
                return false;
            }

            // Запоминаем имя файла для формирования имени лога (вывода)
            FileName = Path.Combine(Path.GetDirectoryName(TaskFileName), Path.GetFileNameWithoutExtension(TaskFileName));
            FileExt = Path.GetExtension(TaskFileName).TrimStart('.').ToUpper();

            // Разбираем аргументы ком. строки
            for (int i = 0; i < args.GetLength(0) - 1; i++)
            {
                // An unknown switch gives null and is skipped. Later switches override earlier
                // ones, so "-MAX -MIN" leaves minimization.
                object Value = Commands[args[i].ToUpper()];
                if (Value != null)
                {
                    switch ((int)Value)
                    {
                        // 0 - MAX
                        case 0:
                            SetMaxExtrem = true;
                            break;

                        // 1 - MIN
                        case 1:
                            SetMaxExtrem = false;
                            break;

                        // 2 - CON
                        case 2:
                            LogType = 'C';
                            break;

                        // 3 - NUL
                        case 3:
                            LogType = 'N';
                            break;

                        // 4 - FILE
                        case 4:
                            LogType = 'F';
                            break;

                        // 5 - DEBUG
                        case 5:
                            LogType = 'D';
                            break;

                        // 6 - FIB
                        case 6:
                            FindBasis = 1;
                            break;

                        // 7 - FAB
                        case 7:
                            FindBasis = 2;
                            break;

                        // 8 - SIM
                        case 8:
                            SolvigMethod = MethodType.Simplex;
                            break;

                        // 9 - DLS
                        case 9:
                            SolvigMethod = MethodType.DualSimplex;
                            break;

                        // 10 - MDS
                        case 10:
                            SolvigMethod = MethodType.ModifiedSimplex;
                            break;

                        // 11 - INT
                        case 11:
                            SolvigMethod = MethodType.LinIntegerProgrammimg;
                            break;

                        // 12 - DNC
                        case 12:
                            DoCanonization = false;
                            break;
                    }
                }
            }

            return true;
        }

        private static AbstractSolvingMethod ChooseSolvingMethod(ref TaskType T)
        {

            // The default method stands for "not chosen", so the method stored in the task
            // decides.
            if (SolvigMethod == MethodType.ModifiedSimplex)
                SolvigMethod = T.eMethod;

            switch (SolvigMethod)
            {
                case MethodType.DualSimplex:
                    L.Debug("Start dual simplex method.");
                    SM = new DualSimplex(L, S);
                    break;

                case MethodType.ModifiedSimplex:
                    L.Debug("Start modified simplex method.");
                    SM = new ModSimplex(L,S);
                    break;

                case MethodType.Parametric:
                    L.Debug("Start solving parametric task.");
                    SM = new Parametric(L, S);
                    break;

                case MethodType.LinIntegerProgrammimg:
                    L.Debug("Start liner-integer problem solving.");
                    SM = new IntegerPrograming(L, S);
                    break;

                case MethodType.Simplex:
                    L.Debug("Start simplex method (M-task method).");
                    SM = new Simplex(L, S);
                    break;
            }

            // The basis-search mode from -FIB or -FAB is applied to whichever solver was created.
            SM.TryFoundBasis = FindBasis;
            return SM;
        }

        /// <summary>
        ///     Загрузка параметров настроек
        /// </summary>
        private static void LoadSettings()
        {
            // Created before loading so that S stays non-null even when LoadSettings fails and the
            // error is only printed.
            S = new Settings();
            try
            {
                // Загрузка настроек
                S.LoadSettings();
            }
            catch (LPException ex)
            {
                System.Console.WriteLine(ex.ToString());
                return;
            }
        }

        /// <summary>
        ///     Создание логера
        /// </summary>
        private static void CreateLog()
        {
            // This instance is kept for 'C', 'F' and the default; 'N' and 'D' replace it with
            // their own logger types.
            L = new EventLogging(S);
            switch (LogType)
            {
                case 'C':
                    L.SetConsoleLogging();
                     break;

                case 'F':
                    L.SetFileLogging(FileName + ".repout");
                    break;

                case 'N':
                    L = null;
                    L = new NullLogging(S);
                    break;

                case 'D':
                    L = null;
                    L = new DebugLogging(S);
                    break;

                // Reached only for a LogType other than the four that switches set, and falls back
                // to console logging.
                default:
                    L.SetConsoleLogging();
                    break;
            }
        }

        /// <summary>
        ///     Печать помощи
        /// </summary>
        private static void PrintHelp()
        {
            // Shown when no arguments are given.
            System.Console.WriteLine("Using: LinProg.exe <options> <task>");
        }
	}
}
