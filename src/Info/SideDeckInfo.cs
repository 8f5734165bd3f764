/*
 * Plain data record for one side deck, filled by SideDeckManager.New and shown by SideDeckIcon; it
 * has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using DiskCardGame;
using InscryptionAPI.Saves;

namespace CustomSideDeck.Info
{
	public class SideDeckInfo
	{
		/// <summary>
		/// Set by SideDeckManager.New as modPrefix + "_" + name and used as the lookup key.
		/// </summary>
		public string internalName;
		public string displayName, description;
		public string csdType;
		public int numCards;
		public string defaultCard;
		public List<string> cards, options; 
		public string cardBack, pixelCardBack;
		public bool isAqua, act1, act3, kayceesMod;
		public int challengePoints;
		public bool canEditDuringRun;
	}
}
