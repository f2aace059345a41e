/*
 * Shows the end screen of a daily challenge run: the game's name and version, the date the level
 * was generated and the population reached. It offers to keep playing in sandbox or to quit, which
 * deletes the save. Init must run before UpdateData or Quit, since both read the cached play data.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class DailyChallenge : UIScreen {
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private TextMeshProUGUI dateText;
	[SerializeField] private TextMeshProUGUI scoreText;
	[SerializeField] private ColonyInfoControllerUI resourcePanelUI;

	private PlayData playData;

	public override ScreenType GetScreenType() {
		return ScreenType.DailyChallenge;
	}

	public override void Init() {
		base.Init();
		playData = GameManager.Instance.PlayData;
	}

	public override void UpdateData(bool immediateUpdate = false) {
		if (immediateUpdate) {
			resourcePanelUI.UpdateData(playData);
			titleText.text = $"{Application.productName}\n<size=50%>{Application.version}</size>";
			dateText.text = playData.scenarioData.levelGeneratorData.DateCreated.ToString("dd.MM.yyyy");
			scoreText.text = playData.RealPopulation.ToString();
		}
		else {
			// A deferred update only sets the flag inherited from UIScreen and leaves the texts
			// unchanged for now.
			triggerUpdate = true;
		}
	}

	public void KeepPlaying() {
		UIManager.Instance.SetScreen(ScreenType.Game);

		GameManager.Instance.ContinueInSandbox(false);
	}

	public void Quit() {
		GameLoader.Instance.LoadMainMenu(false);
		// The save to delete is found from the game mode and slot stored in the cached play data
		// header, after the main menu load is requested.
		SaveLoad.DeleteGame(playData.header.gameMode, playData.header.slotNumber);
	}
}
