/*
 * Builds a piecewise-quadratic function: every run of three consecutive X-sorted points gets a
 * parabola A·X² + B·X + C. CalcY evaluates the parabola of the last part that starts below X.
 * Because parts overlap, each part is used from its first point to its second, except the last,
 * which also covers its final interval. cQuadraticPart raises PropertyChanged only when a
 * coefficient actually changes, so bound views can follow edits. Solve must run before the
 * instance CalcY or Plot.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;
using Coordinate;

namespace QuadraticInterpolation
{

  [Serializable]
  public class cQuadraticPart : INotifyPropertyChanged
  {
    /// <summary>
    /// NonSerialized on the event's backing field keeps subscribers out of the serialized part.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    protected double _A;
    protected double _B;
    protected double _C;
    protected double _Begin;

    public cQuadraticPart()
    {
      A = 0F;
      B = 0F;
      C = 0F;
      Begin = 0F;
    }

    public cQuadraticPart(double A, double B, double C, double Begin)
    {
      this.A = A;
      this.B = B;
      this.C = C;
      this.Begin = Begin;
    }

    public cQuadraticPart(cCoordinate Coordinate0,
      cCoordinate Coordinate1,
      cCoordinate Coordinate2)
    {

      Solve(Coordinate0, Coordinate1, Coordinate2);
    }

    public cQuadraticPart(double X0, double Y0,
      double X1, double Y1,
      double X2, double Y2)
    {
      Solve(X0, Y0, X1, Y1, X2, Y2);
    }

    public void Solve(cCoordinate Coordinate0,
      cCoordinate Coordinate1,
      cCoordinate Coordinate2)
    {
      Solve(Coordinate0.X, Coordinate0.Y,
        Coordinate1.X, Coordinate1.Y,
        Coordinate2.X, Coordinate2.Y);
    }

    public void Solve(double X0, double Y0,
      double X1, double Y1,
      double X2, double Y2)
    {
      // Expands the Newton form Y0 + k2·(X − X0) + A·(X − X0)(X − X1) into A, B and C, and equal X
      // values divide by zero. Example: (0,0), (1,1), (2,4) give k2 = 1, A = (3 − 1)/2 = 1, B = 0,
      // C = 0, which is Y = X².
      double k = Y0;
      double k2 = (Y1 - Y0) / (X1 - X0);

      A = ((Y2 - Y1) / (X2 - X1)) - ((Y1 - Y0) / (X1 - X0));
      A = A / (X2 - X0);
      C = k - (k2 * X0) + (A * X0 * X1);
      B = k2 - (A * X0) - (A * X1);
      Begin = X0;
    }

    public double A
    {
      get { return _A; }
      set
      {
        // Notifies only on a real change, and CallerMemberName fills in "A" as the property name.
        if (value != _A)
        {
          _A = value;
          NotifyPropertyChanged();
        }
      }
    }

    public double B
    {
      get { return _B; }
      set
      {
        if (value != _B)
        {
          _B = value;
          NotifyPropertyChanged();
        }
      }
    }

    public double C
    {
      get { return _C; }
      set
      {
        if (value != _C)
        {
          _C = value;
          NotifyPropertyChanged();
        }
      }
    }

    public double Begin
    {
      get { return _Begin; }
      set
      {
        if (value != _Begin)
        {
          _Begin = value;
          NotifyPropertyChanged();
        }
      }
    }

    public void refresh()
    {
      // A null property name tells listeners that every property may have changed.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

  }

  public class cQuadraticInterpolation
  {
    private List<cCoordinate> Coordinates;

    public List<cQuadraticPart> Parts { get; private set; }

    public int Count { get { return Coordinates.Count; } }

    public cQuadraticInterpolation()
    {
      Coordinates = new List<cCoordinate>();
    }

    public void AddXY(double X, double Y)
    {
      Coordinates.Add(new cCoordinate(X, Y));
    }

    public void Add(List<cCoordinate> NewCoordinates)
    {
      Coordinates.AddRange(NewCoordinates);
    }

    public void Clear()
    {
      Coordinates.Clear();
    }

    private void sortCoordinates()
    {
      Coordinates.Sort((c1, c2) => c1.X.CompareTo(c2.X));
    }

    public List<cQuadraticPart> Solve()
    {
      Parts = new List<cQuadraticPart>();
      sortCoordinates();
      // N points give N-2 parts, and fewer than three points leave Parts empty.
      for (int i = 0; i < Coordinates.Count - 2; i++)
      {
        Parts.Add(new cQuadraticPart(
          Coordinates[i], Coordinates[i + 1], Coordinates[i + 2]));
      }

      return Parts;
    }

    public double CalcY(double X)
    {
      int Num = 0;
      // Same selection as the linear version: the strict test sends X equal to a part's Begin to
      // the previous part.
      for (int i = 0; i < Parts.Count; i++)
      {
        if (X > Parts[i].Begin)
          Num = i;
        else
          break;
      }

      return (Parts[Num].A * X * X) + (Parts[Num].B * X) + Parts[Num].C;
    }

    public static double CalcY(double X, List<cQuadraticPart> Parts)
    {
      int Num = 0;
      for (int i = 0; i < Parts.Count; i++)
      {
        if (X > Parts[i].Begin)
          Num = i;
        else
          break;
      }

      // An empty part list returns 0 instead of indexing into it.
      if (Parts.Count > 0)
        return (Parts[Num].A * X * X) + (Parts[Num].B * X) + Parts[Num].C;

      return 0;
    }

    public List<cCoordinate> Plot()
    {
      List<cCoordinate> Output = new List<cCoordinate>();
      // Samples 11 evenly spaced X values per interval with both ends included, so each inner
      // point appears twice in Output. Example: interval 2 to 4 gives 2, 2.2, …, 4.
      for (int i = 0; i < Coordinates.Count - 1; i++)

        for (int j = 0; j <= 10; j++)
        {
          double X = Coordinates[i].X + ((Coordinates[i + 1].X - Coordinates[i].X) * (j / 10.0));
          Output.Add(new cCoordinate(X, CalcY(X)));
        }

      return Output;
    }

    public cCoordinate this[int i]
    {
      get => Coordinates[i];
      set => Coordinates[i] = value;
    }
  }

}
