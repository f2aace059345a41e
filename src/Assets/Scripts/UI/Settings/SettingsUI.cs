/*
 * Applies player settings and stores them in PlayerPrefs. Init reads each stored value, falling
 * back to a default, and pushes it to the screen, quality settings, audio mixer and static config
 * through the setters. It then calls InitControls, which moves the toggles and dropdowns to match
 * and builds the resolution, language and GUI-scale lists. Each setter writes its PlayerPrefs key
 * as it applies the value, so Init also writes back defaults for keys that were missing.
 * SetResolution indexes finalResolutions, which only InitControls fills, so InitControls must run
 * before a resolution is chosen.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingsUI : PanelUI
{
	[SerializeField] private ExtendedToggle debugModeToggle;
	[SerializeField] private ExtendedToggle moveCameraOnScreenEdgesToggle;
	[SerializeField] private ExtendedToggle pixelPerfectToggle;
	[SerializeField] private ExtendedToggle toggleFullscreen;
	[SerializeField] private ExtendedToggle toggleVSync;
	[SerializeField] private ExtendedToggle toggleLines;
	[SerializeField] private LanguageList supportedLanguages;
	[SerializeField] private TMP_FontAsset[] scalableFonts;
	[SerializeField] private TMP_Dropdown dropdownGuiScale;
	[SerializeField] private TMP_Dropdown dropdownLanguages;
	[SerializeField] private TMP_Dropdown dropdownResolutions;
	[SerializeField] private CanvasScaler[] canvasScalers;

	private Resolution[] resolutions;

	
	[SerializeField] private Slider masterSlider;
	[SerializeField] private Slider musicSlider;
	[SerializeField] private Slider soundSlider;
	[SerializeField] private Slider guiSlider;
	/// <summary>
	/// Holds the filtered resolutions, in the same order as the dropdown options, so a dropdown
	/// index is also an index into this list.
	/// </summary>
	private List<Resolution> finalResolutions;
	public AudioMixer master;

	public void InitControls()
	{
		debugModeToggle.isOn = PlayerPrefs.GetInt("SETTING_DEBUG", 0) > 0;
		moveCameraOnScreenEdgesToggle.isOn = PlayerPrefs.GetInt("SETTING_CAMERA_EDGE", 0) > 0;
		pixelPerfectToggle.isOn = PlayerPrefs.GetInt("SETTING_PIXEL_PERFECT", 1) > 0;
		// With no default given, a missing key reads as 0, so the toggle starts off.
		toggleFullscreen.isOn = PlayerPrefs.GetInt("SETTING_FULLSCREEN") > 0;
		toggleVSync.isOn = PlayerPrefs.GetInt("SETTING_VSYNC", 1) > 0;
		toggleLines.isOn = PlayerPrefs.GetInt("SETTING_LINES", 0) > 0;

		resolutions = Screen.resolutions;
		List<string> options = new List<string>();
		finalResolutions = new List<Resolution>();

		// Both values read as 0 when nothing is saved, which makes the nearest-match search below
		// favour the smallest listed sizes.
		int pW = PlayerPrefs.GetInt("SETTING_RESOLUTION_WIDTH");
		int pH = PlayerPrefs.GetInt("SETTING_RESOLUTION_HEIGHT");

		int resIndex = 0;
		// Starts as a large sentinel, so the first kept resolution always becomes the best match.
		int diff = 100000;

		int resCounter = 0;
		
		for (int i = 0; i < resolutions.Length; i++)
		{
			Resolution res = resolutions[i];
			// Resolutions narrower than 1000 pixels are never offered.
			if (res.width < 1000)
			{
				continue;
			}

			string option = $"{res.width} x {res.height}";
			// The same size at several refresh rates appears only once; the first occurrence from
			// Screen.resolutions is kept.
			if (options.Contains(option))
			{
				continue;
			}

			options.Add(option);
			finalResolutions.Add(res);
			// The distance is the sum of width and height differences. For example, a saved size
			// of 1920x1080 against 1680x1050 gives 240 + 30 = 270, while an exact match gives 0
			// and wins. The strict < keeps the earlier entry on ties.
			int d = Mathf.Abs(res.width - pW) + Mathf.Abs(res.height - pH);
			if (d < diff)
			{
				diff = d;
				resIndex = resCounter;
			}

			resCounter++;
		}

		// Applies the nearest match at once, so a saved size missing from this display is replaced
		// by the closest listed one and saved again.
		SetResolution(resIndex);

		dropdownResolutions.ClearOptions();

		dropdownResolutions.AddOptions(options);

		// Sets the dropdown without raising its change event, since the resolution was already
		// applied just above.
		dropdownResolutions.SetValueWithoutNotify(resIndex);

		// When the key is missing or holds "auto", the system language is mapped through
		// supportedLanguages; otherwise the stored code is used as is.
		string savedLanguageCode = PlayerPrefs.HasKey("SETTING_LANGUAGE")
			? PlayerPrefs.GetString("SETTING_LANGUAGE") == "auto"
				? supportedLanguages.GetLanguageCode(Application.systemLanguage)
				: PlayerPrefs.GetString("SETTING_LANGUAGE")
			: supportedLanguages.GetLanguageCode(Application.systemLanguage);


		// The options list is reused for language names; the native name is preferred and the enum
		// name is the fallback.
		options.Clear();
		foreach (SupportedLanguage supportedLanguage in supportedLanguages.list)
		{
			options.Add(string.IsNullOrEmpty(supportedLanguage.languageNativeName)
				? supportedLanguage.language.ToString()
				: supportedLanguage.languageNativeName);
		}


		dropdownLanguages.ClearOptions();
		dropdownLanguages.AddOptions(options);
		// Unlike the other dropdowns, this assignment goes through value, which can raise the
		// dropdown's change event.
		dropdownLanguages.value = supportedLanguages.GetLanguageIndex(savedLanguageCode);
		
		
		UpdateGUIScaleOptions();
	}

	private void UpdateGUIScaleOptions()
	{
		// The index is 0 for LARGE, 1 for DEFAULT and 2 for SMALL. It is the same number
		// SetGuiScale receives, and it defaults to 1.
		int savedGuiScale = PlayerPrefs.GetInt("SETTING_GUI_SCALE", 1);

		List<string> options = new List<string>();
		// The labels are localized again on every call, which is why SetLanguage calls this method
		// after a language change.
		options.Add(HelperTools.Localize("LARGE"));
		options.Add(HelperTools.Localize("DEFAULT"));
		options.Add(HelperTools.Localize("SMALL"));

		dropdownGuiScale.ClearOptions();
		dropdownGuiScale.AddOptions(options);

		dropdownGuiScale.SetValueWithoutNotify(savedGuiScale);
	}

	public override void Init()
	{
		ToggleScreenEdges(PlayerPrefs.GetInt("SETTING_CAMERA_EDGE", 0) > 0);
		TogglePixelPerfect(PlayerPrefs.GetInt("SETTING_PIXEL_PERFECT", 1) > 0);
		ToggleDebug(PlayerPrefs.GetInt("SETTING_DEBUG") > 0);
		ToggleFPS(PlayerPrefs.GetInt("SETTING_FPS") > 0);
		// The debug toggle's parent row is always hidden, although the stored debug flag is still
		// applied.
		debugModeToggle.transform.parent.gameObject.SetActive(false);
		// Each volume slider is set from its saved value and the matching mixer parameter is then
		// set explicitly. The defaults are 4, 6, 15 and 15.
		masterSlider.value = PlayerPrefs.GetInt("SETTING_MASTER_VOLUME", 4);
		ChangeVolume(masterSlider.value);
		musicSlider.value = PlayerPrefs.GetInt("SETTING_MUSIC_VOLUME", 6);
		ChangeMusic(musicSlider.value);
		soundSlider.value = PlayerPrefs.GetInt("SETTING_SOUND_VOLUME", 15);
		ChangeSound(soundSlider.value);
		guiSlider.value = PlayerPrefs.GetInt("SETTING_UI_VOLUME", 15);
		ChangeUI(guiSlider.value);
		// A -1 default marks a first run. Then the current screen size is saved, so InitControls
		// selects it, and fullscreen follows the screen's current state.
		int isFullscreen = PlayerPrefs.GetInt("SETTING_FULLSCREEN", -1);
		if (isFullscreen < 0)
		{
			PlayerPrefs.SetInt("SETTING_RESOLUTION_WIDTH", Screen.currentResolution.width);
			PlayerPrefs.SetInt("SETTING_RESOLUTION_HEIGHT", Screen.currentResolution.height);
			isFullscreen = Screen.fullScreen ? 1 : 0;
		}

		ToggleFullscreen(isFullscreen == 1);
		ToggleVSync(PlayerPrefs.GetInt("SETTING_VSYNC", 1) > 0);
		ToggleLines(PlayerPrefs.GetInt("SETTING_LINES", 0) > 0);

		SetGuiScale(PlayerPrefs.GetInt("SETTING_GUI_SCALE", 1));
		
		// Runs last, after the setters above have written every key, so the controls reflect the
		// values just applied.
		InitControls();
	}

	public void ToggleDebug(bool debug)
	{
		PlayerPrefs.SetInt("SETTING_DEBUG", debug ? 1 : 0);
		GameManager.debugMode = debug;
	}

	public void ToggleScreenEdges(bool enable)
	{
		PlayerPrefs.SetInt("SETTING_CAMERA_EDGE", enable ? 1 : 0);
		Config.moveCameraOnScreenEdges = enable;
	}

	public void TogglePixelPerfect(bool enable)
	{
		PlayerPrefs.SetInt("SETTING_PIXEL_PERFECT", enable ? 1 : 0);
		// Raises a flag so the camera recomputes its zoom under the new pixel-perfect setting.
		CameraBehavior.recalculateZoom = true;
		Config.pixelPerfectCamera = enable;
	}
	
	public void ToggleFPS(bool fps)
	{
		// Only stores the flag; nothing else is changed here.
		PlayerPrefs.SetInt("SETTING_FPS", fps ? 1 : 0);
	}

	public void ToggleFullscreen(bool isOn)
	{
		Screen.fullScreen = isOn;
		PlayerPrefs.SetInt("SETTING_FULLSCREEN", isOn ? 1 : 0);
	}

	public void ToggleVSync(bool isOn)
	{
		// A vSyncCount of 1 waits for every vertical blank; 0 turns syncing off.
		QualitySettings.vSyncCount = (isOn ? 1 : 0);
		PlayerPrefs.SetInt("SETTING_VSYNC", isOn ? 1 : 0);
	}

	public void ToggleLines(bool isOn)
	{
		Config.showTilesEdges = isOn;
		PlayerPrefs.SetInt("SETTING_LINES", isOn ? 1 : 0);
	}

	private void SetLanguage(int index)
	{
		// -1 stands for automatic language selection.
		if (index == -1)
		{
			SetLanguage("auto");
			return;
		}
		
		SetLanguage(supportedLanguages.GetLanguage(index).languageCode);
	}

	public void SetLanguage(string code)
	{
		// "auto" is stored as is, so the next start resolves the system language again. Only the
		// applied code is the resolved one.
		LocalizationManager.CurrentLanguageCode = code == "auto" ? supportedLanguages.GetLanguageCode(Application.systemLanguage) : code;
		PlayerPrefs.SetString("SETTING_LANGUAGE", code);
		
		// Refresh localized text
		UIManager.Instance.UpdateData(false);
		UpdateGUIScaleOptions();
		
		if (scalableFonts != null)
		{
			foreach (TMP_FontAsset f in scalableFonts)
			{
				var f_FaceInfo = f.faceInfo;
				// Sets the glyph scale of the listed font assets to 1.2 when the current code is
				// "zh" and to 1 otherwise. This affects text drawn with those assets.
				f_FaceInfo.scale = LocalizationManager.CurrentLanguageCode.Equals("zh") ? 1.2f : 1f;
				f.faceInfo = f_FaceInfo;
			}
		}
	}
	
	public void SetGuiScale(int code)
	{
		PlayerPrefs.SetInt("SETTING_GUI_SCALE", code);
		
		// Apply Gui scale
		if (canvasScalers != null)
		{
			// 9 + code times 108 gives 972 for LARGE (0), 1080 for DEFAULT (1) and 1188 for SMALL
			// (2). When a scaler matches on height, a taller reference height draws the UI
			// smaller.
			int yScale = 108 * (9 + code);
			foreach (CanvasScaler scaller in canvasScalers)
			{
				// Only the reference height changes; each scaler keeps its own width.
				scaller.referenceResolution = new Vector2(scaller.referenceResolution.x, yScale);
			}
		}
	}

	public void SetResolution(int resolution)
	{
		Resolution res = finalResolutions[resolution];
		// Fullscreen comes from the stored preference rather than from Screen, so ToggleFullscreen
		// must already have saved it.
		bool isFullscreen = PlayerPrefs.GetInt("SETTING_FULLSCREEN") > 0;
		Screen.SetResolution(res.width, res.height, isFullscreen);
		PlayerPrefs.SetInt("SETTING_RESOLUTION_WIDTH", res.width);
		PlayerPrefs.SetInt("SETTING_RESOLUTION_HEIGHT", res.height);
	}

	public void ChangeVolume(float volume)
	{
		// The raw slider value is saved truncated to an int, and InitControls reloads that
		// integer.
		PlayerPrefs.SetInt("SETTING_MASTER_VOLUME", (int)volume);
		// Dividing by 20 gives a linear gain, which is then turned into decibels with 20 * log10.
		// For example, 4 becomes 0.2, about -14 dB; 15 becomes 0.75, about -2.5 dB; 20 becomes 0
		// dB. Zero maps to -100 dB because log10(0) is negative infinity.
		volume /= 20f;
		if (volume == 0f)
		{
			master.SetFloat("MasterVolume", -100f);
		}
		else
		{
			master.SetFloat("MasterVolume", Mathf.Log10(volume) * 20f);
		}
	}

	public void ChangeMusic(float volume)
	{
		// Uses the same slider-to-decibel mapping as ChangeVolume, applied to the music parameter.
		PlayerPrefs.SetInt("SETTING_MUSIC_VOLUME", (int)volume);
		volume /= 20f;
		if (volume == 0f)
		{
			master.SetFloat("MusicVolume", -100f);
		}
		else
		{
			master.SetFloat("MusicVolume", Mathf.Log10(volume) * 20f);
		}
	}

	public void ChangeSound(float volume)
	{
		// Uses the same mapping, applied to the sound-effects parameter.
		PlayerPrefs.SetInt("SETTING_SOUND_VOLUME", (int)volume);
		volume /= 20f;
		if (volume == 0f)
		{
			master.SetFloat("SoundVolume", -100f);
		}
		else
		{
			master.SetFloat("SoundVolume", Mathf.Log10(volume) * 20f);
		}
	}
	
	public void ChangeUI(float volume)
	{
		// Uses the same mapping, applied to the UI-sound parameter.
		PlayerPrefs.SetInt("SETTING_UI_VOLUME", (int)volume);
		volume /= 20f;
		if (volume == 0f)
		{
			master.SetFloat("UIVolume", -100f);
		}
		else
		{
			master.SetFloat("UIVolume", Mathf.Log10(volume) * 20f);
		}
	}
}
