using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Background, effect, quiz and countdown sounds, each on its own source; clips are loaded by name
/// from Resources/Audio.
/// </summary>
public class AudioManager : MonoSingleton<AudioManager>
{
	private AudioSource bgSource;
	private AudioSource effectSource;
	private AudioSource gameSource;
	private AudioSource timeSource;
	private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

	private void Awake()
	{
		bgSource = gameObject.AddComponent<AudioSource>();
		effectSource = gameObject.AddComponent<AudioSource>();
		gameSource = gameObject.AddComponent<AudioSource>();
		timeSource = gameObject.AddComponent<AudioSource>();
		bgSource.loop = true;
		gameSource.loop = true;
		timeSource.loop = true;
	}

	private AudioClip GetClip(string audioName)
	{
		if (!clips.ContainsKey(audioName))
		{
			clips[audioName] = Resources.Load<AudioClip>("Audio/" + audioName);
		}
		return clips[audioName];
	}

	public void PlayBgAudio(string audioName)
	{
		bgSource.clip = GetClip(audioName);
		bgSource.Play();
	}

	/// <summary>
	/// An empty name stops the quiz music.
	/// </summary>
	public void PlayGameAudio(string audioName)
	{
		if (string.IsNullOrEmpty(audioName))
		{
			gameSource.Stop();
			return;
		}
		gameSource.clip = GetClip(audioName);
		gameSource.Play();
	}

	/// <summary>
	/// Called every frame of the last seconds, so a countdown already playing goes on.
	/// </summary>
	public void PlayTimeAudio(string audioName)
	{
		if (timeSource.isPlaying)
			return;
		timeSource.clip = GetClip(audioName);
		timeSource.Play();
	}

	public void StopTimeAudio()
	{
		timeSource.Stop();
	}

	public void PlayEffectAudio(string audioName)
	{
		effectSource.PlayOneShot(GetClip(audioName));
	}

	public void SetBgVolume(float volume)
	{
		bgSource.volume = volume;
	}

	public void OnVoiceClose()
	{
		SetMute(true);
	}

	public void OnVoiceOpen()
	{
		SetMute(false);
	}

	private void SetMute(bool mute)
	{
		bgSource.mute = mute;
		effectSource.mute = mute;
		gameSource.mute = mute;
		timeSource.mute = mute;
	}
}
