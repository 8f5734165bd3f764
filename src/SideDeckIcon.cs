/*
 * Hover target on the side deck selection screen. On cursor enter it asks the parent screen to
 * show the translated display name, the description and the number of cards. On exit it clears
 * that message.
 */
using UnityEngine;
using DiskCardGame;
using InscryptionAPI.Saves;

namespace CustomSideDeck
{
	internal class SideDeckIcon : MainInputInteractable
	{
		public CustomSideDeck.Info.SideDeckInfo Info;
		/// <summary>
		/// The parent screen is looked up again on every access rather than cached.
		/// </summary>
		private Plugin.SideDeckSelectionScreen ScreenParent
		{
			get
			{
				return base.GetComponentInParent<Plugin.SideDeckSelectionScreen>();
			}
		}
		public override void OnCursorEnter()
		{
			// With 10 entries in Info.cards, the description is followed by "Contains 10 cards" on
			// a new line.
			ScreenParent.DisplayCardInfo(null, Localization.Translate(Info.displayName), Info.description + "\nContains " + Info.cards.Count + " cards", false);
		}
		public override void OnCursorExit()
		{
			ScreenParent.ClearMessage();
		}
		public override bool CollisionIs2D
		{
			get
			{
				return true;
			}
		}
	}
}
