/*
 * Holds one gift box campaign row and the static parsers that turn its text cells into typed
 * values. Each parser logs a failure and falls back to a default instead of throwing. parseEndDate
 * reuses parseDateTime on the start cell and then adds a span written as a unit and a count joined
 * by "X". The constructor builds the campaign ID from the plot name and both dates.
 */
using System;
using UnityEngine;
using Zenject;

public class GiftBoxCampaignData
{
	public string CampaignID;
	public string PlotName;
	public CardLevel HighestCardLevelToGive;
	public DateTime CampaignStart;
	public DateTime CampaignEnd;
	public float Cooldown;
	public string LocalizationKey;

	public enum TimeUnitType
	{
		day,
		week,
		month
	}

	public GiftBoxCampaignData( string name, CardLevel level, DateTime start, DateTime end, float cd, string locKey)
	{
		PlotName = name;
		HighestCardLevelToGive = level;
		CampaignStart = start;
		CampaignEnd = end;
		Cooldown = cd;
		LocalizationKey = locKey;
		// The dates are concatenated with DateTime's default ToString, so the ID text follows the
		// current culture's date format.
		CampaignID = PlotName + "_" + CampaignStart + "_" + CampaignEnd;
		Debuggable.debug(this, "Created campaign data : " + CampaignID);
	}

	public static DateTime parseEndDate(string st, string raw)
	{
		DateTime startDate = parseDateTime(st);
		TimeUnitType type = TimeUnitType.day;
		int amount = 1;
		string[] arr;

		try
		{
			// For example, "weekX2" splits into ["week","2"], which gives type week and amount 2.
			// When a step throws, whatever was assigned before it stays, and anything not yet
			// assigned keeps the defaults day and 1.
			arr = raw.Split("X".ToCharArray());
			type = TSVExtracting.asCustom(arr, 0, toTimeUnitType, TSVExtracting.toError<TimeUnitType>(arr));
			amount = TSVExtracting.asInt(arr, 1, TSVExtracting.toError<int>(arr));
		}
		catch( Exception e)
		{
			Debug.Log("CampaignData - Failed to parse end date data. " + e.Message);
		}

		// The time of day is dropped, so the span counts from midnight. A start on the 1st with
		// "weekX2" ends on the 15th at 00:00.
		DateTime endDate = new DateTime (startDate.Year, startDate.Month, startDate.Day);
		switch ( type)
		{
		case TimeUnitType.day:
			endDate = endDate.AddDays (amount);
			break;
		case TimeUnitType.week:
			endDate = endDate.AddDays (7 * amount);
			break;
		case TimeUnitType.month:
			endDate = endDate.AddMonths (amount);
			break;
		// This case is reached only if type holds a value outside the three named units.
		default:
			// Campaign ends the next day by default.
			endDate = endDate.AddDays (1);
			break;
		}

		return endDate;
	}

	public static TimeUnitType toTimeUnitType( string raw)
	{
		TimeUnitType type = TimeUnitType.day;
		try
		{
			type = (TimeUnitType)Enum.Parse(typeof(TimeUnitType), raw);
		}
		catch( Exception e)
		{
			Debug.Log("CampaignData - Failed to parse time unit type. " + e.Message);
		}
		return type;
	}

	public static DateTime parseDateTime(string raw)
	{
		// The DateTime is built only after all three fields parse. Any failure, including an
		// out-of-range value such as month 13, leaves the year-3000 fallback. With that start
		// date, GetCurrentCampaign will not pick the campaign as current.
		int year = 3000; int month = 1; int day = 1;
		DateTime campaignStart = new DateTime(year, month, day);
		try
		{
			
			string[] arr = raw.Split("-".ToCharArray());
			year = TSVExtracting.asInt(arr, 0, TSVExtracting.toError<int>(arr));
			month = TSVExtracting.asInt(arr, 1, TSVExtracting.toError<int>(arr));
			day = TSVExtracting.asInt(arr, 2, TSVExtracting.toError<int>(arr));

			campaignStart = new DateTime(year, month, day);
		}
		catch( Exception e)
		{
			Debug.Log("CampaignData - Failed to parse year/month/day. " + e.Message);
		}
		return campaignStart;
	}

	public static CardLevel toCardLevel(string raw)
	{
		// An unknown level name yields Locked.
		CardLevel level = CardLevel.Locked;
		try
		{
			level = (CardLevel)Enum.Parse(typeof(CardLevel), raw);
		}
		catch( Exception e)
		{
			Debug.Log("CampaignData - Failed to parse card level. " + e.Message);
		}
		return level;
	}

	public static float parseCooldown(string raw)
	{
		// The cooldown is read in hours and returned in seconds. "1.5" gives 5400, and a failed
		// parse gives 24 hours, which is 86400. float.Parse uses the current culture's decimal
		// separator.
		float hours = 24;
		try
		{
			hours = float.Parse(raw);
		}
		catch( Exception e)
		{
			Debug.Log("CampaignData - Failed to parse cooldown. " + e.Message);
		}
		return hours * 60 * 60;

	}
}
