/*
 * Data types for Crowd Control. BidWarEntry holds an ID, a name, a sprite and a tint for a bid
 * war. CCBidWarLibrary tracks each ID's bid and reports when the leader changes. CCEffect is an
 * abstract effect base with a pointer constructor for IL2CPP, and CCEffectEntry pairs an ID with a
 * parent ID.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UnityEngine;

namespace EvveTix.CrowdControl
{
    [Serializable]
    public class BidWarEntry
    {
        [JsonInclude]
        protected string m_name;

        [JsonInclude]
        private Sprite m_sprite;

        public string ID { get; protected set; }

        public string Name => m_name;

        public Sprite Sprite => m_sprite;

        /// <summary>
        /// The tint defaults to white, which the first and parameterless constructors keep.
        /// </summary>
        [JsonInclude]
        private Color m_tint = Color.white;

        public Color Tint => m_tint;

        public BidWarEntry(string key, string paramName, Sprite sprite = null)
        {
            ID = key;
            m_name = paramName;
            m_sprite = sprite;
        }

        public BidWarEntry(string key, string paramName, Color tint, Sprite sprite = null)
        {
            ID = key;
            m_name = paramName;
            m_sprite = sprite;
            m_tint = tint;
        }

        public BidWarEntry() { }

        public void SetID(string id) { ID = id; }
    }

    internal class CCBidWarLibrary
    {
        public uint HighestBid { get; private set; }
        public string CurrentWinner { get; private set; } = String.Empty;

        private Dictionary<string, uint> bids = new Dictionary<string, uint>();

        /// <summary>
        /// A new bid replaces that ID's earlier amount, and a zero bid is ignored. The method
        /// returns true only when a new ID takes the lead. For example, A bids 5 and gets true. B
        /// bids 5 and gets false, since the bid must be strictly higher. A then bids 7, which
        /// raises HighestBid but returns false. HighestBid never goes down.
        /// </summary>
        public bool PlaceBid(string id, uint amount)
        {
            if (amount == 0)
                return false;

            if (!bids.ContainsKey(id))
            {
                bids.Add(id, amount);
            }
            else
            {
                bids[id] = amount;
            }

            if (bids[id] <= HighestBid)
                return false;

            HighestBid = bids[id];

            if (id == CurrentWinner)
                return false;

            CurrentWinner = id;

            return true;
        }
    }

    public abstract class CCEffect : CCEffectBase
    {
        public CCEffect(IntPtr ptr) : base(ptr) { }

        public CCEffect() { }
    }
}

[Serializable]
public class CCEffectEntry
{
    public string ID { get; private set; }
    public string ParentID { get; private set; }

    public CCEffectEntry(string id, string parentID = "")
    {
        ID = id;
        ParentID = parentID;
    }
}
