/*
 * Turns the Escape key, which Unity also raises for the Android back button, into the current
 * screen's back action, chosen from MainManager state each frame.
 */
using UnityEngine;

public class AndroidBackKeyManager : MonoBehaviour
{
	static AndroidBackKeyManager _instance;
	MainManager main_manager;

	public static AndroidBackKeyManager Instance
	{
		get
		{
			// Created on first access and kept across scene loads; Init must run before Escape is
			// pressed, since Update reads main_manager.
			if (_instance == null)
			{
				GameObject singleton_obj = new GameObject();            
				singleton_obj.name = "(Singleton)AndroidBackKeyManager";

				DontDestroyOnLoad (singleton_obj);
				_instance = singleton_obj.AddComponent<AndroidBackKeyManager>();
			}
			return _instance;
		}
	}

	public void Init(MainManager main_manager)
	{
		this.main_manager = main_manager;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			switch (main_manager.state)
			{
				case CurrentState.TITLE:
					// Ignored while the title is busy; an open credits panel closes first,
					// otherwise the quit panel toggles.
					if (!main_manager.title_manager.action)
					{
						if (main_manager.title_manager.credit_obj.activeSelf)
						{
							main_manager.title_manager.credit_obj.SetActive(false);
						}
						else if (!main_manager.title_manager.quit_obj.activeSelf)
							main_manager.title_manager.quit_obj.SetActive(true);
						else
							main_manager.title_manager.quit_obj.SetActive(false);
					}
					break;
				case CurrentState.SELECT:
					main_manager.stage_manager.OnTitle();
					break;
				case CurrentState.PLAY:
					// Ignored while the game is busy; otherwise opens or closes the pause panel.
					if (main_manager.game_manager.action)
						return;
					if (!main_manager.pause_manager.gameObject.activeSelf)
						main_manager.game_manager.OnPause();
					else
						main_manager.pause_manager.OnClose();
					break;
				case CurrentState.SHOP:
					if (!main_manager.game_manager.action && main_manager.shop_manager.gameObject.activeSelf)
						main_manager.shop_manager.OnClose();
					break;
				case CurrentState.CLEAR:
				case CurrentState.FAILED:
					break;
			}
		}
	}
}
