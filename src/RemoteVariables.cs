/*
 * Holds tuning values as static fields that are set by name from a text config. Load matches the
 * text before the first '=' on each line to a public static field by reflection. It converts the
 * rest to that field's type with invariant culture, then sets loaded.
 */
using System;
using System.Globalization;
using System.Reflection;

public static class RemoteVariables
{
    public static bool loaded;

    public static int Block_Total;
    public static float Block_Span;
    public static float Block_MaxDistance;
    public static float Block_MinSize;
    public static float Block_MaxSize;
    public static float Block_DeltaSize;
    public static float Block_MovingTime;
    public static float Block_Sag;
    public static int Block_PerfectTrigger;
    public static int Block_EndlessMovingOnly;

    public static int Distance_Interval;
    public static float[] Distance_MinMax1;
    public static float[] Distance_MinMax2;
    public static float[] Distance_MinMax3;
    public static float[] Distance_MinMax4;

    public static float JumpHeight;
    public static float FingerSpeed;
    public static float FingerSensitivity;
    public static int UpSpeedScore;
    public static float UpSpeedMax;
    public static float DiamondsRate;
    public static float FixLatency;

    public static int MaxContinue;
    public static int Tutorial_AdsStar;
    public static float AdsTime;
    public static bool EnablePokkt;

    public static string DataVersion;
    public static string DefaultDataVersion;
    public static string LanguageVersion;
    public static string DefaultLanguageVersion;
    public static string ConfigPath;
    public static string DataPath;

    // Lines are "key=value"; a float array is written "min,max". Unknown keys are skipped.
    public static void Load(string text)
    {
        foreach (string line in text.Split('\n'))
        {
            int i = line.IndexOf('=');
            // The test i > 0 skips lines with no '=' or nothing before it; a name that matches no
            // field also gives null.
            FieldInfo field = i > 0 ? typeof(RemoteVariables).GetField(line.Substring(0, i).Trim()) : null;
            if (field == null)
            {
                continue;
            }
            // Trim also drops the carriage return left by CRLF line ends.
            string value = line.Substring(i + 1).Trim();
            if (field.FieldType == typeof(float[]))
            {
                // "0.5,1.5" becomes {0.5f, 1.5f}. A part that does not parse throws, so the
                // earlier lines stay applied and loaded stays false.
                field.SetValue(null, Array.ConvertAll(value.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture)));
            }
            else
            {
                // An unparsable int, float or bool value throws here in the same way.
                field.SetValue(null, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
        }
        loaded = true;
    }
}
