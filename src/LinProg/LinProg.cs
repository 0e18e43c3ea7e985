using System.Collections;
using System.Diagnostics;
using System.Globalization;

namespace LinProg
{
	public enum ExtDirection { MINIMUM, MAXIMUM }

	public enum MethodType { Simplex, DualSimplex, ModifiedSimplex, Parametric, LinIntegerProgrammimg }

	public enum DebugOptions { TraceParsing }

	/// <summary>An error of the task or its solving, shown to the user as "Error: message".</summary>
	public class LPException : Exception
	{
		public LPException(string Message) : base(Message) { }

		public override string ToString() => "Error: " + Message;
	}

	/// <summary>Settings read from LinProg.ini beside the program.</summary>
	public class Settings
	{
		public ArrayList Trace = new ArrayList();

		public void LoadSettings()
		{
			try
			{
				foreach (string Line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "LinProg.ini")))
					if (Line.StartsWith("Trace="))
						foreach (string Name in Line.Substring(6).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
							Trace.Add(Enum.Parse<DebugOptions>(Name));
			}
			catch (Exception ex)
			{
				throw new LPException("Unable to load settings: " + ex.Message);
			}
		}
	}

	/// <summary>A task: rows A x (relation) B and the objective C (+ t*D for the parametric method).</summary>
	public class TaskType
	{
		public ExtDirection eExtremalization = ExtDirection.MINIMUM;
		public MethodType eMethod = MethodType.ModifiedSimplex;
		public ArrayList Names = new ArrayList();
		public List<double> C = new List<double>(), D, B = new List<double>();
		public List<List<double>> A = new List<List<double>>();
		public List<string> Rel = new List<string>();
		public double T0, T1;

		public int M => A.Count;
		public int N => C.Count;

		/// Column of the variable, appended to every row when it is new; a null name makes an unnamed column.
		public int Col(string Name)
		{
			int j = Names.IndexOf(Name);
			if (j >= 0)
				return j;
			if (Name != null)
				Names.Add(Name);
			C.Add(0);
			D?.Add(0);
			foreach (List<double> Row in A)
				Row.Add(0);
			return N - 1;
		}

		public void Canonize()
		{
			for (int i = 0; i < M; i++)
			{
				if (Rel[i] != "=")
					A[i][Col(null)] = Rel[i] == "<=" ? 1 : -1;
				Rel[i] = "=";
				if (B[i] < 0)
				{
					B[i] = -B[i];
					for (int j = 0; j < N; j++)
						A[i][j] = -A[i][j];
				}
			}
		}

		/// Rounded to 6 decimals, without a negative zero.
		public static string Fmt(double v) => (Math.Round(v, 6) + 0.0).ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>Writes the log to nothing, the console or a file.</summary>
	public class EventLogging
	{
		protected TextWriter W;
		protected Stopwatch Clock = new Stopwatch();

		public EventLogging(Settings S) { }

		public void SetConsoleLogging() => W = Console.Out;

		public void SetFileLogging(string Name) => W = new StreamWriter(Name) { AutoFlush = true };

		public virtual void Debug(string Msg) => W?.WriteLine(Msg);

		public void StartLogin()
		{
			Clock.Restart();
			Debug("Log started: " + DateTime.Now);
		}

		public void ShutDown()
		{
			Debug("Log finished");
			if (W is StreamWriter)
				W.Close();
		}

		public void DumpTaskTable(TaskType T)
		{
			for (int i = 0; i < T.M; i++)
				Debug(string.Join(" ", T.A[i].Select(TaskType.Fmt)) + " " + T.Rel[i] + " " + TaskType.Fmt(T.B[i]));
			Debug("F: " + string.Join(" ", T.C.Select(TaskType.Fmt)) + " -> " + (T.eExtremalization == ExtDirection.MAXIMUM ? "MAX" : "MIN"));
		}
	}

	public class NullLogging : EventLogging
	{
		public NullLogging(Settings S) : base(S) { }
	}

	/// <summary>Logs to the console, each line led by the milliseconds since StartLogin.</summary>
	public class DebugLogging : EventLogging
	{
		public DebugLogging(Settings S) : base(S)
		{
			W = Console.Out;
		}

		public override void Debug(string Msg) => base.Debug("[" + Clock.ElapsedMilliseconds + " ms] " + Msg);
	}
}
