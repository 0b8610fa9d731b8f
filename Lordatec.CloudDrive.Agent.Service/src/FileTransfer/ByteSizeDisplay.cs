/*
 * Turns a non-negative byte count into a localized text such as "1.5 KB" and its unit. The
 * constructor computes these once, so Display, Value and Unit never change afterwards. Instances
 * convert implicitly from long and to string, and compare equal by Value alone.
 */
#region

using System;
using System.Globalization;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.FileTransfer;

[Immutable]
public sealed class ByteSizeDisplay : IEquatable<ByteSizeDisplay>
{
   public enum Units
   {
      Bytes,
      Kb,
      Mb,
      Gb,
      Tb
   }

   /// <summary>
   /// Resolved on first use through Nls. RenderDisplay runs inside the constructor, so that first
   /// use happens during construction.
   /// </summary>
   private ITranslateString _nls;

   public ByteSizeDisplay(long value)
   {
      // Zero passes and renders as "0 Bytes"; a negative value fails the check.
      Check.Argument(value >= 0, "Only positive sizes exist!");

      Value = value;
      (string display, Units unit) = RenderDisplay();
      Display = display;
      Unit = unit;
   }

   private ITranslateString Nls => _nls ??= Tr<ByteSizeDisplay>.Nls;

   public string Display { get; }

   public long Value { get; }

   public Units Unit { get; }

   public static implicit operator ByteSizeDisplay(long value)
   {
      return new ByteSizeDisplay(value);
   }

   public static implicit operator string(ByteSizeDisplay display)
   {
      return display?.Display;
   }

   private (string, Units) RenderDisplay()
   {
      if (Value == 0)
      {
         return (Nls["{0} Bytes", 0], Units.Bytes);
      }

      // Determine the suffix and readable value. 
      int i = (int)Math.Min(Math.Floor(Math.Log(Math.Max(Value - 0.5, 0.1), 1024)), 4);
      // i is the power of 1024 below Value, capped at 4. Subtracting 0.5 moves exact powers down a
      // step, so 1024 gives i 0 and dblValue 1024, which the four-digit case turns into "1 KB".
      // For Value 1 the log is negative, so i is -1 and dblValue is 1024, which ends as "1 Bytes".
      double dblValue = Value / Math.Pow(1024, i);

      // this rounds off the number to the correct number of significant digits: e.g. 501 stays 501, 099 becomes 99 etc.
      int numDecimalsValue = (int)Math.Round(Math.Log10(dblValue) + 0.5);

      // For 1536, i is 1 and dblValue 1.5; Log10 gives 0.18, plus 0.5 rounds to 1, so "#.##"
      // yields "1.5" in the current culture's format.
      string resultValue = numDecimalsValue switch
      {
         1 => $"{dblValue:#.##}",
         2 => $"{dblValue:##.#}",
         3 => $"{dblValue:###}",
         4 => "1",
         _ => dblValue.ToString(CultureInfo.CurrentCulture)
      };

      // round 999.5 => 1000 => 1 MB
      if (numDecimalsValue == 4)
      {
         i++;
      }

      switch (i)
      {
         case 0:
            return (Nls["{0} Bytes", resultValue], Units.Bytes);
         case 1:
            return (Nls["{0} KB", resultValue], Units.Kb);
         case 2:
            return (Nls["{0} MB", resultValue], Units.Mb);
         case 3:
            return (Nls["{0} GB", resultValue], Units.Gb);
         default:
            return (Nls["{0} TB", resultValue], Units.Tb);
      }
   }

   #region IEquatable<ByteSizeDisplay>

   /// <summary>
   /// Only Value is compared, since Display and Unit are derived from it.
   /// </summary>
   public bool Equals(ByteSizeDisplay other)
   {
      if (other is null)
      {
         return false;
      }

      if (ReferenceEquals(this, other))
      {
         return true;
      }

      return Value == other.Value;
   }

   public override bool Equals(object obj)
   {
      return ReferenceEquals(this, obj) || obj is ByteSizeDisplay other && Equals(other);
   }

   public override int GetHashCode()
   {
      return Value.GetHashCode();
   }

   /// <summary>
   /// The static object.Equals handles null on either side before calling the override.
   /// </summary>
   public static bool operator ==(ByteSizeDisplay left, ByteSizeDisplay right)
   {
      return Equals(left, right);
   }

   public static bool operator !=(ByteSizeDisplay left, ByteSizeDisplay right)
   {
      return !Equals(left, right);
   }

   #endregion
}
