/*
 * Gates the main menu behind a one-time email prompt, then opens a logging session keyed on that
 * address. Start waits for the progress singleton and reads the saved email. If none is saved it
 * shows the prompt panel; otherwise it logs in at once. Submit takes the typed address, logs in,
 * saves it and swaps the panels back. _hasPromptEmail decides which panels Initialize shows, and a
 * non-empty _emailAddress decides whether quitting sends a logout.
 */
using System.Collections;
using System.Collections.Generic;
using CoreLogCollector.DataModel.Models.Enums;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
	public class TCM_GRound : MMPersistentSingleton<TCM_GRound>
	{
		public StorageCoreManager CoreManager;
		public GameObject GRoundPanel;
		public InputField EmailInput;
		public Button SubmitButton;
		
		protected string _emailAddress = "";
		protected bool _hasPromptEmail = false;

		protected GameObject MainMenuPanel;
		protected GameObject SocialMediaPanel;

		protected virtual void Start()
		{
			StartCoroutine(WaitProgressLoad());
		}

		protected virtual void Update()
		{
			// The button stays disabled while the field is empty, so it cannot submit an empty
			// address.
			SubmitButton.interactable = (EmailInput.text != "");
		}

		public virtual void Submit()
		{
			_emailAddress = EmailInput.text;
			
			// memberID is assigned before Initialize, and both come before the API calls, in the
			// same order that WaitProgressLoad uses.
			CoreManager.memberID = _emailAddress;
			CoreManager.Initialize();
			CoreManager.GetApi().InstallInfos(InstallType.FromGRound, StorageCoreManager.GetReferrerName(), "APPVersion", StateType.Yes, ResultType.Win, "InstallErrorMessage", "");
			CoreManager.GetApi().ConnectInfos(ConnectType.ConnectDB, "Login", FlowType.Begin);
			
			// Set before Initialize so that it takes the branch that restores the main menu and
			// hides the prompt.
			_hasPromptEmail = true;

			MMSingleton<TCM_ProgressManager>.Instance.SaveGRoundEmail(_emailAddress);
			Initialize();
		}
		
		protected virtual void Initialize()
		{
			// Panels are found by name once and then cached. A panel whose name is not found is
			// skipped, but GRoundPanel is toggled in both branches.
			if (!_hasPromptEmail)
			{
				if (!MainMenuPanel)
				{
					MainMenuPanel = GameObject.Find("Main Menu");
				}

				if (MainMenuPanel)
				{
					MainMenuPanel.SetActive(false);
				}

				if (!SocialMediaPanel)
				{
					SocialMediaPanel = GameObject.Find("Social Media");
				}

				if (SocialMediaPanel)
				{
					SocialMediaPanel.SetActive(false);
				}

				GRoundPanel.SetActive(true);
			}
			else
			{
				if (!MainMenuPanel)
				{
					MainMenuPanel = GameObject.Find("Main Menu");
				}

				if (MainMenuPanel)
				{
					MainMenuPanel.SetActive(true);
				}

				if (!SocialMediaPanel)
				{
					SocialMediaPanel = GameObject.Find("Social Media");
				}

				if (SocialMediaPanel)
				{
					SocialMediaPanel.SetActive(true);
				}

				GRoundPanel.SetActive(false);
			}
		}

		protected virtual void OnApplicationQuit()
		{
			if (!string.IsNullOrEmpty(_emailAddress))
			{
				CoreManager.GetApi().ConnectInfos(ConnectType.ConnectDB, "Logout", FlowType.End);
			}
		}

		private IEnumerator WaitProgressLoad()
		{
			yield return new WaitForEndOfFrame();
			// Waits for the end of the first frame, then polls every frame until the progress
			// manager singleton exists, so the saved email can be read.
			yield return new WaitUntil(()=>
			{
				return MMSingleton<TCM_ProgressManager>.Instance != null;
			});
			
			var emailStr = MMSingleton<TCM_ProgressManager>.Instance.GetGRoundEmail();

			// A null or empty saved email shows the prompt. Any other value logs in without
			// prompting and leaves the panels as they are.
			if (string.IsNullOrEmpty(emailStr))
			{
				_hasPromptEmail = false;
				Initialize();
			}
			else
			{
				_hasPromptEmail = true;
				_emailAddress = emailStr;

				CoreManager.memberID = _emailAddress;
				CoreManager.Initialize();
				CoreManager.GetApi().InstallInfos(InstallType.FromGRound, StorageCoreManager.GetReferrerName(),
				                                  "APPVersion", StateType.Yes, ResultType.Win,
				                                  "InstallErrorMessage", "");
				CoreManager.GetApi().ConnectInfos(ConnectType.ConnectDB, "Login", FlowType.Begin);
			}
			
			yield return null;
		}
	}
}
