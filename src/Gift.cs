/*
 * Holds gift records: a Gift pairs a GiftData reward with sender details and gift IDs, or holds
 * only recipient details. GiftOpened and GiftSent turn open and send events into string
 * dictionaries, where a throw keeps earlier keys and adds an "Error" entry.
 */
#region Using
using System;
using System.Collections.Generic;
#endregion Using

public class Gift
{
	public GiftData data;
	public string FromID;
	public string FromName;
	public string ToID;
	public string ToName;
	public List<string> GiftIDs;
	public GiftSenderType SenderType;

	/// <summary>
	/// GiftIDs starts with just this one ID, so callers can append more.
	/// </summary>
	public Gift (GiftData gd, string fromid, string fromname, string giftID, GiftSenderType senderType = GiftSenderType.FBFriend)
	{
		data = gd;
		FromID = fromid;
		FromName = fromname;
		GiftIDs = new List<string>();
		GiftIDs.Add(giftID);
		SenderType = senderType;
	}

	/// <summary>
	/// Recipient-only form: data, sender fields and GiftIDs stay null.
	/// </summary>
	public Gift (string toID, string toName)
	{
		ToID = toID;
		ToName = toName;
	}
}

public class GiftData
{
	public Reward reward;
	/// <summary>
	/// Relative roll weight; each gift spans weight values, so a weight of 0 is never drawn.
	/// </summary>
	public int weight;

	public GiftData(Reward gr, int w)
	{
		reward = gr;
		weight = w;
	}
}

public class GiftOpened
{
	public Gift Gift;
	public GiftOpenType OpenType;
	public GiftSenderType SenderType;
	public string ReceivedIn;
	public UnityEngine.Transform SlerpTransform;

	public GiftOpened()
	{

	}

	public Dictionary<string,string> asDictionary()
	{
		Dictionary<string,string> d = new Dictionary<string,string>();
		try
		{
			// A null Gift, data or reward throws on this first Add, so the result then holds only
			// "Error".
			d.Add("RewardType", this.Gift.data.reward.Type.ToString());
			d.Add("RewardAmount", this.Gift.data.reward.Amount.ToString());
			d.Add("OpenType", OpenType.ToString());
			d.Add("SenderType", SenderType.ToString());
			d.Add("ReceivedIn", ReceivedIn);
		}
		catch (Exception e)
		{
			d.Add("Error", e.Message);
		}
		return d;
	}
}

public class GiftSent
{
	public GiftSendType SendType;
	public string ReasonSent;

	public GiftSent(GiftSendType sendType, string reason = "FromMole")
	{
		SendType = sendType;
		ReasonSent = reason;
	}

	public Dictionary<string,string> asDictionary()
	{
		Dictionary<string,string> d = new Dictionary<string,string>();
		try
		{
			d.Add("SendType", SendType.ToString());
			// A null ReasonSent is stored as a null value rather than producing "Error".
			d.Add("ReasonSent", ReasonSent);
		}
		catch (Exception e)
		{
			d.Add("Error", e.Message);
		}
		return d;
	}
}
