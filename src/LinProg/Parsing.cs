/*
 * Turns task text into a TaskType: LoadTaskToParcer stores the file text, then Analyzer parses it
 * and returns the filled task. The LP parsers split the text into ';'-ended statements and route
 * each by its key before the ':'. New variable names become columns through TaskType.Col. The MPS
 * parser walks lines, tracks the current section and maps row names to row indices. A failure in
 * any statement or line is rethrown as a ParsingException quoting it.
 */
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LinProg.Parsing
{
	public class ParsingException : LPException
	{
		public ParsingException(string Message) : base(Message) { }
	}

	/// <summary>Reads a task file and builds its TaskType.</summary>
	public abstract class Provider
	{
		/// <summary>
		/// Only MPSProvider reads this, since MPS text carries no objective sense; set it before
		/// calling Analyzer.
		/// </summary>
		public ExtDirection WorkExtremalization;
		protected string Text;
		protected TaskType T = new TaskType();

		public void LoadTaskToParcer(string FileName) => Text = File.ReadAllText(FileName);

		public abstract object Analyzer();

		public virtual void UpdateSettings(ref Settings S) { }

		protected static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	/// <summary>The LP format: "max: 3x1 + 2x2; c1: x1 + x2 <= 4;".</summary>
	public class LPProvider : Provider
	{
		const string Term = @"(\d*\.?\d+)?\s*\*?\s*([A-Za-z_]\w*)";

		public override object Analyzer()
		{
			foreach (string St in Regex.Replace(Text, "//.*", "").Split(';'))
			{
				string s = St.Trim();
				// With no ':' c is -1, so the key is empty and the whole text is the body; any key
				// other than max or min, such as a label like c1, makes a constraint.
				int c = s.IndexOf(':');
				try
				{
					if (s != "")
						Statement(c < 0 ? "" : s.Substring(0, c).Trim().ToLower(), s.Substring(c + 1).Trim());
				}
				catch (Exception)
				{
					throw new ParsingException("Bad statement: " + s);
				}
			}
			return T;
		}

		protected virtual void Statement(string Key, string Body)
		{
			if (Key == "max" || Key == "min")
			{
				T.eExtremalization = Key == "max" ? ExtDirection.MAXIMUM : ExtDirection.MINIMUM;
				Expr(Body, T.C);
				return;
			}
			// Group 3 must be a plain number: for "x1 + x2 < 4" it is "4" and "<" is stored as
			// "<="; a failed match leaves it empty and Num throws.
			Match m = Regex.Match(Body, "^([^<>=]*)([<>]?=|[<>])([^<>=]*)$");
			string Rel = m.Groups[2].Value;
			T.B.Add(Num(m.Groups[3].Value.Trim()));
			T.Rel.Add(Rel == "=" ? Rel : Rel.Substring(0, 1) + "=");
			// The row is sized to the current column count first, so Col extends it with the other
			// rows when the expression names a new variable.
			T.A.Add(new List<double>(new double[T.N]));
			Expr(m.Groups[1].Value, T.A[T.M - 1]);
		}

		/// Adds the terms of an expression to the coefficients To.
		protected void Expr(string e, List<double> To)
		{
			// Terms are added, not set: "3x1 - x2" adds 3 and -1, a missing number counts as 1,
			// and a repeated max statement sums into C. To must be a list that Col extends: C, D
			// or a row of A.
			if (!Regex.IsMatch(e, @"^\s*[+-]?\s*" + Term + @"(\s*[+-]\s*" + Term + @")*\s*$"))
				throw new FormatException();
			foreach (Match m in Regex.Matches(e, @"([+-]?)\s*" + Term))
				To[T.Col(m.Groups[3].Value)] += (m.Groups[1].Value == "-" ? -1 : 1) * (m.Groups[2].Success ? Num(m.Groups[2].Value) : 1);
		}
	}

	/// <summary>The .PRB/.SIM format: the LP format with method, trace, param and range statements.</summary>
	public class LinProgProvider : LPProvider
	{
		ArrayList Trace = new ArrayList();

		protected override void Statement(string Key, string Body)
		{
			switch (Key)
			{
				case "method":
					T.eMethod = Enum.Parse<MethodType>(Body);
					break;
				case "trace":
					Trace.Add(Enum.Parse<DebugOptions>(Body));
					break;
				case "param":
					// Columns created later are appended to D by Col, so param may come before or
					// after other statements.
					T.D = new List<double>(new double[T.N]);
					Expr(Body, T.D);
					break;
				case "range":
					string[] r = Body.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					T.T0 = Num(r[0]);
					T.T1 = Num(r[1]);
					break;
				default:
					base.Statement(Key, Body);
					break;
			}
		}

		public override void UpdateSettings(ref Settings S) => S.Trace.AddRange(Trace);
	}

	/// <summary>Free MPS: sections NAME, ROWS, COLUMNS, RHS, ENDATA.</summary>
	public class MPSProvider : Provider
	{
		public override object Analyzer()
		{
			T.eExtremalization = WorkExtremalization;
			Hashtable Rows = new Hashtable();
			string Section = "";
			foreach (string Line in Text.Split('\n'))
			{
				string[] f = Line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 0 || Line.StartsWith("*"))
					continue;
				if (!char.IsWhiteSpace(Line[0]))
				{
					Section = f[0];
					if (Array.IndexOf(new[] { "NAME", "ROWS", "COLUMNS", "RHS", "ENDATA" }, Section) < 0)
						throw new ParsingException("Unsupported section: " + Section);
					continue;
				}
				try
				{
					if (Section == "ROWS")
					{
						// The N row is the objective (-1); the others get the next row.
						Rows.Add(f[1], f[0] == "N" ? -1 : T.M);
						if (f[0] != "N")
						{
							T.Rel.Add(f[0] switch { "L" => "<=", "G" => ">=", "E" => "=", _ => throw new FormatException() });
							T.B.Add(0);
							T.A.Add(new List<double>(new double[T.N]));
						}
					}
					else if (Section == "COLUMNS" && !Line.Contains("'MARKER'") || Section == "RHS")
					{
						// Fields after the first are (row, value) pairs. An unknown row name gives
						// null, whose cast to int throws. A repeated pair overwrites the earlier
						// value, and RHS values for the objective row are dropped.
						int j = Section == "RHS" ? -1 : T.Col(f[0]);
						for (int k = 1; k + 1 < f.Length; k += 2)
						{
							int i = (int)Rows[f[k]];
							if (j >= 0)
								(i < 0 ? T.C : T.A[i])[j] = Num(f[k + 1]);
							else if (i >= 0)
								T.B[i] = Num(f[k + 1]);
						}
					}
				}
				catch (Exception)
				{
					throw new ParsingException("Bad line: " + Line.Trim());
				}
			}
			return T;
		}
	}
}
