/*
 * Rounds a value to the nearest multiple of resolution, with halves going away from zero, by
 * rounding the magnitude and restoring the sign. A resolution of zero or below returns the value
 * unchanged.
 */
namespace Tex.MathFunctions
{
  public static class cMathFunctions
  {
    public static float fixValue(float value, float resolution)
    {
      if (resolution > 0)
      {
        bool negative = value < 0;
        if (value < 0) value *= -1;
        value /= resolution;
        value += 0.5F;
        // Adding 0.5 before truncating rounds. Example: 2.36 at 0.1 gives 23.6, then 24.1, then
        // 24, then 2.4.
        value = ((int)value) * resolution;
        if (negative) value *= -1;
      }
      return (value);
    }

    public static double fixValue(double value, double resolution)
    {
      if (resolution > 0)
      {
        bool negative = value < 0;
        if (value < 0) value *= -1;
        value /= resolution;
        value += 0.5F;
        value = ((long)value) * resolution;
        if (negative) value *= -1;
      }
      return (value);
    }

  }

}
