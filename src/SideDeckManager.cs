/*
 * Static registry of side decks. New builds a SideDeckInfo from its arguments, copies the card and
 * option names into new lists, appends the result to sideDecksList and returns it.
 * GetSideDeckByName searches that same list by internal name, so a deck can be found only after
 * New has registered it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using DiskCardGame;
using InscryptionAPI.Helpers;
using CustomSideDeck.Info;

namespace CustomSideDeck
{
	public static class SideDeckManager
	{
		public static List<SideDeckInfo> sideDecksList = new List<SideDeckInfo>();

		public static SideDeckInfo New(string modPrefix, string name, string type, List<string> cards, List<string> options, string defaultCard, int numCards = 10, string cardBack = null, string pixelCardBack = null, bool isAqua = false, int challengePoints = 0, bool canEditDuringRun = false, bool act1 = false, bool act3 = false, bool kayceesMod = true)
		{
			SideDeckInfo sideDeckInfo = new SideDeckInfo();
			// For example, modPrefix "abc" and name "Deck" give "abc_Deck".
			sideDeckInfo.internalName = modPrefix + "_" + name;
			sideDeckInfo.numCards = numCards;
			sideDeckInfo.defaultCard = defaultCard;
			sideDeckInfo.cards = new List<string>();
			sideDeckInfo.options = new List<string>();
			sideDeckInfo.csdType = type;
			sideDeckInfo.cardBack = cardBack;
			sideDeckInfo.pixelCardBack = pixelCardBack;
			sideDeckInfo.isAqua = isAqua;
			sideDeckInfo.challengePoints = challengePoints;
			sideDeckInfo.canEditDuringRun = canEditDuringRun;
			sideDeckInfo.act1 = act1;
			sideDeckInfo.act3 = act3;
			sideDeckInfo.kayceesMod = kayceesMod;
			
			// Copying means later changes to the caller's lists do not reach the stored deck; a
			// null cards or options list throws here, before the deck is added.
			foreach (string card in cards)
			{
				sideDeckInfo.cards.Add(card);
			}
			foreach (string option in options)
			{
				sideDeckInfo.options.Add(option);
			}
			
			// No duplicate check is made, so registering the same internal name twice stores two
			// entries.
			sideDecksList.Add(sideDeckInfo);
			return sideDeckInfo;
		}
		public static SideDeckInfo GetSideDeckByName(string name)
		{
			// List.Find returns the first deck with that name, or null if none matches.
			return sideDecksList.Find(sideDeck => sideDeck.internalName == name);
		}
	}
}
