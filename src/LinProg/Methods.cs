using System.Collections;
using static LinProg.TaskType;

namespace LinProg.Methods
{
	/// <summary>The simplex table code that all methods share: table rows [b | a], then a row of reduced costs per objective.</summary>
	public abstract class AbstractSolvingMethod
	{
		protected const double Eps = 1e-7, BigM = 1e6;
		protected EventLogging L;
		protected TaskType T;
		protected List<double[]> Tab, A0;
		protected List<int> Bas;
		// m rows, n task columns, Ne - n artificial columns after them, Nt columns in all.
		protected int m, n, Ne, Nt, Iter;
		protected ArrayList Out = new ArrayList();
		public int TryFoundBasis;

		public AbstractSolvingMethod(EventLogging L, Settings S) => this.L = L;

		public abstract void Solve(ref TaskType T);

		public void ShowStatistics()
		{
			foreach (string Line in Out)
				Console.WriteLine(Line);
			Console.WriteLine("Iterations: " + Iter);
		}

		/// Builds the start table; Mode is TryFoundBasis, or 3 for the dual method's basis of +1/-1 columns.
		protected void Start(TaskType T, int Mode)
		{
			this.T = T;
			Nt = n = T.N;
			m = T.M;
			Bas = new List<int>();
			for (int i = 0; i < m; i++)
			{
				if (T.Rel[i] != "=" || T.B[i] < 0)
					throw new LPException("Task is not canonical");
				int b = -1;
				for (int j = n - 1; j >= 0 && Mode > 0; j--)
					if ((T.A[i][j] == 1 || Mode == 3 && T.A[i][j] == -1) && T.A.Count(r => r[j] != 0) == 1)
						b = j;
				if (b < 0 && Mode % 2 == 1)
					throw new LPException("Initial basis not found");
				Bas.Add(b < 0 ? Nt++ : b);
			}
			Ne = Nt;
			double s = T.eExtremalization == ExtDirection.MAXIMUM ? -1 : 1;
			A0 = new List<double[]>();
			for (int i = 0; i < m + (T.D == null ? 1 : 2); i++)
			{
				double[] r = new double[Nt + 1];
				List<double> a = i < m ? T.A[i] : i == m ? T.C : T.D;
				for (int j = 0; j < n; j++)
					r[j + 1] = (i < m ? 1 : s) * a[j];
				for (int j = n; j < Nt && i == m; j++)
					r[j + 1] = BigM;
				if (i < m)
				{
					r[0] = T.B[i];
					// An artificial column gets its 1; a row whose basis column has -1 is turned over.
					double u = r[Bas[i] + 1] = Bas[i] < n ? r[Bas[i] + 1] : 1;
					for (int j = 0; j <= Nt; j++)
						r[j] *= u;
				}
				A0.Add(r);
			}
			Tab = Init();
			for (int i = 0; i < m; i++)
				Pivot(i, Bas[i], false);
		}

		protected virtual List<double[]> Init() => A0.Select(r => (double[])r.Clone()).ToList();

		/// Column k of the table, objective rows included.
		protected virtual double[] Column(int k) => Tab.Select(r => r[k + 1]).ToArray();

		protected virtual double Price(int j) => Column(j)[m];

		protected bool Art(int j) => j >= n && j < Ne;

		protected void Pivot(int p, int k, bool Step = true)
		{
			if (Step)
				L.Debug("Iteration " + ++Iter + ": column " + (k + 1) + " enters the basis in row " + (p + 1));
			double[] c = Column(k), P = Tab[p];
			for (int j = 0; j < P.Length; j++)
				P[j] /= c[p];
			for (int r = 0; r < Tab.Count; r++)
				for (int j = 0; j < P.Length && r != p; j++)
					Tab[r][j] -= c[r] * P[j];
			Bas[p] = k;
		}

		/// Column k enters the basis in the row of least ratio.
		protected void Enter(int k)
		{
			double[] c = Column(k);
			int p = -1;
			for (int i = 0; i < m; i++)
				if (c[i] > Eps && (p < 0 || Tab[i][0] / c[i] < Tab[p][0] / c[p]))
					p = i;
			if (p < 0)
				throw new LPException("Objective function is unbounded");
			Pivot(p, k);
		}

		/// The column of most negative reduced cost, -1 when there is none.
		protected int Best()
		{
			int k = -1;
			double Least = -Eps;
			for (int j = 0; j < Nt; j++)
				if (!Art(j) && Price(j) is double d && d < Least)
				{
					Least = d;
					k = j;
				}
			return k;
		}

		protected void Primal()
		{
			for (int k; (k = Best()) >= 0; )
				Enter(k);
			for (int i = 0; i < m; i++)
				if (Art(Bas[i]) && Tab[i][0] > Eps)
					throw new LPException("Task has no feasible solution");
		}

		/// Dual simplex steps until no right side is negative; Fail is the message when no column can enter.
		protected void Dual(string Fail)
		{
			for (; ; )
			{
				int p = -1, k = -1;
				for (int i = 0; i < m; i++)
					if (Tab[i][0] < (p < 0 ? -Eps : Tab[p][0]))
						p = i;
				if (p < 0)
					return;
				double[] R = Tab[p];
				double Least = double.MaxValue;
				for (int j = 0; j < Nt; j++)
					if (!Art(j) && R[j + 1] < -Eps && Price(j) / -R[j + 1] is double d && d < Least)
					{
						Least = d;
						k = j;
					}
				if (k < 0)
					throw new LPException(Fail);
				Pivot(p, k);
			}
		}

		protected double[] X()
		{
			double[] x = new double[Nt];
			for (int i = 0; i < m; i++)
				x[Bas[i]] = Tab[i][0];
			return x;
		}

		protected double Sum(List<double> c) => c.Zip(X(), (v, x) => v * x).Sum();

		/// Keeps the result lines: F (or the given text for it) and the named variables.
		protected void Report(string F)
		{
			double[] x = X();
			Out.Add("F = " + (F ?? Fmt(Sum(T.C))));
			for (int j = 0; j < T.Names.Count; j++)
				Out.Add(T.Names[j] + " = " + Fmt(x[j]));
		}
	}

	/// <summary>The M-method on a full simplex table.</summary>
	public class Simplex : AbstractSolvingMethod
	{
		public Simplex(EventLogging L, Settings S) : base(L, S) { }

		public override void Solve(ref TaskType T)
		{
			Start(T, TryFoundBasis);
			Primal();
			Report(null);
		}
	}

	/// <summary>The revised simplex method: its table is [x | basis inverse], columns are computed from the start table.</summary>
	public class ModSimplex : Simplex
	{
		public ModSimplex(EventLogging L, Settings S) : base(L, S) { }

		protected override List<double[]> Init() => A0.Select((r, i) =>
		{
			double[] e = new double[m + 1];
			if (i < m)
			{
				e[0] = r[0];
				e[i + 1] = 1;
			}
			return e;
		}).ToList();

		protected override double[] Column(int k) => Tab.Select((r, i) => Enumerable.Range(0, m).Sum(q => r[q + 1] * A0[q][k + 1]) + (i < m ? 0 : A0[i][k + 1])).ToArray();
	}

	public class DualSimplex : AbstractSolvingMethod
	{
		public DualSimplex(EventLogging L, Settings S) : base(L, S) { }

		public override void Solve(ref TaskType T)
		{
			Start(T, 3);
			if (Best() >= 0)
				throw new LPException("Start basis is not dual feasible");
			Dual("Task has no feasible solution");
			Report(null);
		}
	}

	/// <summary>Gomory's cutting-plane method: every named variable is integer.</summary>
	public class IntegerPrograming : Simplex
	{
		public IntegerPrograming(EventLogging L, Settings S) : base(L, S) { }

		static double Frac(double v) => v - Math.Floor(v + Eps) < Eps ? 0 : v - Math.Floor(v);

		public override void Solve(ref TaskType T)
		{
			Start(T, TryFoundBasis);
			Primal();
			for (int p; (p = Fractional()) >= 0; )
			{
				L.Debug("Cut from row " + (p + 1));
				for (int r = 0; r < Tab.Count; r++)
				{
					double[] Row = Tab[r];
					Array.Resize(ref Row, Nt + 2);
					Tab[r] = Row;
				}
				double[] Cut = Tab[p].Select(v => -Frac(v)).ToArray();
				Cut[Nt + 1] = 1;
				Tab.Insert(m, Cut);
				Bas.Add(Nt++);
				m++;
				Dual("Task has no integer solution");
			}
			Report(null);
		}

		/// The row of a named variable with the largest fractional part, -1 when all are integer.
		int Fractional()
		{
			int p = -1;
			for (int i = 0; i < m; i++)
				if (Bas[i] < T.Names.Count && Frac(Tab[i][0]) > (p < 0 ? Eps : Frac(Tab[p][0])))
					p = i;
			return p;
		}
	}

	/// <summary>The objective C + t*D for t from T0 to T1, solved interval by interval.</summary>
	public class Parametric : Simplex
	{
		double t;

		public Parametric(EventLogging L, Settings S) : base(L, S) { }

		protected override double Price(int j)
		{
			double[] c = Column(j);
			return c[m] + t * c[m + 1];
		}

		public override void Solve(ref TaskType T)
		{
			if (T.D == null)
				throw new LPException("Task has no parameter");
			t = T.T0;
			Start(T, TryFoundBasis);
			for (Primal(); ; )
			{
				// The basis stays optimal up to the least t at which a reduced cost turns negative.
				double u = T.T1;
				int k = -1;
				for (int j = 0; j < Nt; j++)
				{
					double[] c = Column(j);
					if (!Art(j) && c[m + 1] < -Eps && -c[m] / c[m + 1] < u)
					{
						u = -c[m] / c[m + 1];
						k = j;
					}
				}
				if (u > t + Eps)
				{
					Out.Add("t = " + Fmt(t) + " .. " + Fmt(u));
					Report(Fmt(Sum(T.C)) + " + " + Fmt(Sum(T.D)) + "*t");
				}
				if (k < 0)
					return;
				t = u;
				L.Debug("t = " + Fmt(t));
				Enter(k);
			}
		}
	}
}
