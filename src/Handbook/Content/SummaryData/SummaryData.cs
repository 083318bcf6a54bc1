/*
 * Serializable data for one summary entry: an identifier, whether it starts locked, the title and
 * sprite shown once unlocked, and its SummaryValues.
 */
using System;
using UnityEngine;

namespace Handbook.Content.SummaryData
{
    [Serializable]
    public class SummaryData
    {
        [Header("Identifier")]
        public string Identifier;
        [Header("Locked By Default")] 
        public bool IsLockedByDefault;
        [Header("UnlockedContent")]
        public string Title;
        public Sprite Image;
        [Header("Summary Values")]
        public SummaryValues SummaryValues;
    }
}
