/*
 * Copies saved player counters and timestamps from a JSON object into BaseData after the base
 * converter has filled its own fields. Each number is read as a JSON number first, then as a
 * string that is logged and parsed, and otherwise takes a default.
 */
using UnityEngine;

public class LegacyBaseDataConverter : BaseDataConverterImpl
{   
    public override void fillBaseData(JSONObject j, BaseData pd)
    {
        base.fillBaseData(j, pd);
        
        pd.LastSaved                    = asLongWithStringFallback( j, "LastSaved", () => 0 );
        // These defaults keep whatever value pd already holds, while LastSaved falls back to 0.
        pd.LastSessionStart.Value       = asLongWithStringFallback( j, "LastSessionStart", () => pd.LastSessionStart.Value );
        pd.InstallTime                  = asLongWithStringFallback( j, "InstallTime", () => pd.InstallTime );

        pd.SumOfPreviousSessionTimes.Value   = asLongWithStringFallback( j, "SumOfPreviousSessionTimes", () => 0 );
        // A missing DaysRetained or SessionNumber becomes -1, not 0.
        pd.DaysRetained.Value                = asIntWithStringFallback( j, "DaysRetained", () => -1 );
        pd.SessionNumber.Value               = asIntWithStringFallback( j, "SessionNumber", () => -1 );

        pd.PurchasesMade.Value               = asIntWithStringFallback( j, "PurchasesMade", () => 0 );
        pd.AdsInLifetime                     = asIntWithStringFallback( j, "AdsInLifetime", () => 0 );
        pd.AdsInSession                      = asIntWithStringFallback( j, "AdsInSession", () => 0 );
        pd.MinutesInGame                     = asLongWithStringFallback( j, "MinutesInGame", () => 0 );
    }

    /// <summary>
    /// The string parse runs only when the int read fails, and orDefault runs only when the key has
    /// no usable value.
    /// </summary>
    int asIntWithStringFallback( JSONObject j, string key, System.Func<int> orDefault ) => 
        j.asInt( key, () => j.asCustom( key, (f) => {                
                Debug.Log( $"{key} not found as int, parsing from: {f}");
                // For example, a stored "12" becomes 12, but "12a" throws a FormatException.
                return int.Parse( f.str );
            }, () => orDefault() )
        );
    

    long asLongWithStringFallback( JSONObject j, string key, System.Func<long> orDefault ) => 
        j.asLong( key, () => j.asCustom( key, (f) => {                
                Debug.Log( $"{key} not found as long, parsing from: {f}");
                return long.Parse( f.str );
            }, () => orDefault() )
        );
}
