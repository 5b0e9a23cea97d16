/*
 * Keeps a registry of LocalizeText and LocalizeImage components so ApplyLanguage can tell each
 * registered component to refresh its localized content. Components are expected to add themselves
 * and remove themselves again, or they stay in the lists.
 */
using QuavoNor;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
	public class LanguageManager : SingletonBaseBehaviour<LanguageManager>
	{
		public SystemLanguage Language = SystemLanguage.Japanese;

		private List<LocalizeText> localizeTextList = new List<LocalizeText>();
		private List<LocalizeImage> localizeImageList = new List<LocalizeImage>();

		public override void OnAwake()
		{
			// Loads the LocalizeSet asset from the Resources-style path while this singleton
			// wakes.
			BaseScriptableObject<LocalizeSet>.Load("ScriptableObjects/LocalizeSet");
		}

		public void ApplyLanguage()
		{
			foreach (var text in localizeTextList)
			{
				text.ApplyLocalizeData();
			}
			foreach (var image in localizeImageList)
			{
				image.ApplyLocalizeData();
			}
		}

		public void AddLocalizeText(LocalizeText text)
		{
			localizeTextList.Add(text);
		}

		public void RemoveLocalizeText(LocalizeText text)
		{
			localizeTextList.Remove(text);
		}

		public void AddLocalizeImage(LocalizeImage image)
		{
			localizeImageList.Add(image);
		}

		public void RemoveLocalizeImage(LocalizeImage image)
		{
			localizeImageList.Remove(image);
		}
	}
}
