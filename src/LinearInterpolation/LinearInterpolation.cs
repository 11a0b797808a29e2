/*
 * Builds a piecewise-linear function from (X, Y) points. Points are collected first. Solve sorts
 * them by X and fits one line between each neighbouring pair. CalcY evaluates the line of the last
 * segment that starts below X. Solve must run before the instance CalcY or Plot, since Parts stays
 * null until then, and points added later take effect only after Solve runs again.
 */
using System;
using System.Collections.Generic;
using Coordinate;

namespace LinearInterpolation
{
  [Serializable]
  public class cLinearPart
  {

    public cLinearPart()
    {
      A = 0.0F;
      B = 0.0F;
      Begin = 0.0F;
    }

    public cLinearPart(double A, double B, double Begin)
    {
      this.A = A;
      this.B = B;
      this.Begin = Begin;
    }

    public cLinearPart(cCoordinate Coordinate0,
      cCoordinate Coordinate1)
    {

      Solve(Coordinate0, Coordinate1);
    }

    public cLinearPart(double X0, double Y0,
      double X1, double Y1)
    {
      Solve(X0, Y0, X1, Y1);
    }

    public void Solve(cCoordinate Coordinate0,
      cCoordinate Coordinate1)
    {
      Solve(Coordinate0.X, Coordinate0.Y, Coordinate1.X, Coordinate1.Y);
    }

    public void Solve(double X0, double Y0,
      double X1, double Y1)
    {
      // Slope through both points, and equal X values give an infinite or NaN slope. Example:
      // (1,2) and (3,6) give A = 2, B = 0, Begin = 1.
      A = (Y0 - Y1) / (X0 - X1);
      B = Y0 - (X0 * A);
      Begin = X0;
    }

    public double A { get; set; }

    public double B { get; set; }

    public double Begin { get; set; }
  }

  public class cLinearInterpolation
  {
    private List<cCoordinate> Coordinates;

    public List<cLinearPart> Parts { get; private set; }

    public int Count { get { return Coordinates.Count; } }

    public cLinearInterpolation()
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

    public List<cLinearPart> Solve()
    {
      Parts = new List<cLinearPart>();
      sortCoordinates();
      // N points give N-1 parts, and fewer than two points leave Parts empty.
      for (int i = 0; i < Coordinates.Count - 1; i++)
      {
        Parts.Add(new cLinearPart(
          Coordinates[i], Coordinates[i + 1]));
      }

      return Parts;
    }

    public double CalcY(double X)
    {
      int Num = 0;
      // Keeps the last part whose Begin is strictly below X, so values beyond either end
      // extrapolate the first or last line. Example: Begins 1 and 3 with X = 3 use part 0.
      for (int i = 0; i < Parts.Count; i++)
      {
        if (X > Parts[i].Begin)
          Num = i;
        else
          break;
      }

      return Parts[Num].A * X + Parts[Num].B;

    }

    public static double CalcY(double X, List<cLinearPart> Parts)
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
        return Parts[Num].A * X + Parts[Num].B;

      return 0;
    }

    public List<cCoordinate> Plot()
    {
      List<cCoordinate> Output = new List<cCoordinate>();
      // Evaluates the fit at each stored X, which is in sorted order once Solve has run.
      for (int i = 0; i < Coordinates.Count; i++)
        Output.Add(new cCoordinate(Coordinates[i].X, CalcY(Coordinates[i].X)));

      return Output;
    }

    public cCoordinate this[int i]
    {
      get => Coordinates[i];
      set => Coordinates[i] = value;
    }
  }
}
