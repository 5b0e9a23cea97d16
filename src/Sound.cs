/*
 * Plays sound effects and voices by reusing a fixed pool of AudioSource channels for each kind,
 * and background music on one looping AudioSource. OnAwake builds one silent clip per enum label
 * and adds every AudioSource to this GameObject. It must run before any other method, because the
 * arrays and sources it creates are used without null checks. PlaySE and PlayVoice take a free
 * channel, or recycle the oldest one, then reset it and either play it at once or set a start time
 * that OnUpdate checks each frame. SoundParam is read live: while Mute is set, the play calls
 * return null. OnUpdate stops or resumes the BGM when Mute changes and copies BGMVolume to the BGM
 * source every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// サウンド管理（常駐シーン）
	/// SE・ボイスはチャンネルを使い回して鳴らし、BGMは1チャンネルでループ再生する
	/// クリップはラベル名の無音プレースホルダー
	/// </summary>
	public class Sound : SingletonBaseBehaviour<Sound>
	{
		/// <summary>
		/// A label's int value indexes the clip array built from Enum.GetNames. That only lines up
		/// while the values run 0, 1, 2… in declaration order, as they do here, so the labels must
		/// keep their default numbering.
		/// </summary>
		public enum SELabel
		{
			// システム
			sys_ci,
			sys_ok,
			sys_cancel,
			sys_error,
			sys_select_on,
			sys_select_off,
			sys_window_open,
			sys_window_close,
			// タイトル・メニュー
			title_tap,
			menu_start,
			// ゲーム
			game_boss_appear,
			game_change_normal_ball,
			game_change_penetrate_ball,
			game_countdown,
			game_death_boss,
			game_death_gold,
			game_death_middle,
			game_death_roller,
			game_death_zako,
			game_entry_boss,
			game_entry_middle,
			game_entry_zako,
			game_get_gimmick,
			game_gimmick_appear,
			game_highscore,
			game_hit_gold,
			game_hit_heavy,
			game_hit_light,
			game_hit_middle,
			game_over,
			game_tnt_explosion,
			game_warning,
		}

		public enum VOICELabel
		{
			boss_damage,
			boss_death,
			boss_entry,
			enemy_joy,
			enemy_zombie_a,
			enemy_zombie_b,
			enemy_zombie_c,
			enemy_zombie_d,
			enemy_zombie_e,
			enemy_zombie_f,
			game_over,
		}

		public enum BGMLabel
		{
			Title,
			Menu,
			GameMain,
		}

		/// <summary>
		/// 音の設定
		/// </summary>
		public class SoundParam
		{
			// 消音（SE・ボイス・BGMすべて）
			public bool Mute { get; set; }
			// BGMの音量
			public float BGMVolume { get; set; }
		}

		// 1チャンネル（再生待ちの時刻とフェードを持つ）
		private class Channel
		{
			public AudioSource	Source;
			/// <summary>
			/// updateChannels only acts on values of 0 or more, and getChannel treats only a
			/// negative value as "no pending start", so -1 is the sentinel for both.
			/// </summary>
			public float		StartTime = -1f;	// 遅延再生の開始時刻（-1 = 待ちなし）
			/// <summary>
			/// Kept so that a later stop or a new fade can cancel a fade that is still running on
			/// this channel.
			/// </summary>
			public Coroutine	FadeOut;
		}

		/// <summary>
		/// A count below 1 still gives one channel, because createChannels clamps it with
		/// Mathf.Max.
		/// </summary>
		[SerializeField] private int	seChannelCount		= 16;
		[SerializeField] private int	voiceChannelCount	= 4;
		/// <summary>
		/// The sample count is clipLength times clipFrequency, so 1 second at 8000 Hz gives 8000
		/// samples per clip.
		/// </summary>
		[SerializeField] private float	clipLength			= 1f;	// プレースホルダークリップの長さ（秒）
		[SerializeField] private int	clipFrequency		= 8000;

		private SoundParam	param = new SoundParam() { Mute = false, BGMVolume = 1f };
		private Channel[]	seChannels;
		private Channel[]	voiceChannels;
		private AudioSource	bgmSource;
		private bool		bgmPlay;		// BGMを鳴らしているか（消音中も含む）
		/// <summary>
		/// OnUpdate compares this with param.Mute, so the BGM is stopped or restarted only on the
		/// frame the setting changes, not every frame.
		/// </summary>
		private bool		bgmMute;		// BGMに反映済みの消音状態

		private AudioClip[]	seClips;
		private AudioClip[]	voiceClips;
		private AudioClip[]	bgmClips;

		/// <summary>
		/// Returns the live settings object, so a caller's change applies on the next play call or
		/// the next OnUpdate.
		/// </summary>
		public SoundParam Param { get { return this.param; } }

		public override void OnAwake()
		{
			base.OnAwake();

			this.seClips = createClips(typeof(SELabel));
			this.voiceClips = createClips(typeof(VOICELabel));
			this.bgmClips = createClips(typeof(BGMLabel));

			this.seChannels = createChannels(this.seChannelCount);
			this.voiceChannels = createChannels(this.voiceChannelCount);
			this.bgmSource = this.gameObject.AddComponent<AudioSource>();
			this.bgmSource.loop = true;
		}

		public override void OnUpdate()
		{
			// 遅延再生
			updateChannels(this.seChannels);
			updateChannels(this.voiceChannels);

			// BGMの音量と消音
			this.bgmSource.volume = this.param.BGMVolume;
			if (this.bgmMute != this.param.Mute)
			{
				this.bgmMute = this.param.Mute;
				if (this.bgmMute)
				{
					// This is Stop rather than Pause, so unmuting later plays the track again from
					// its beginning.
					this.bgmSource.Stop();
				}
				else if (this.bgmPlay)
				{
					this.bgmSource.Play();
				}
			}
		}

		/// <summary>
		/// SE再生（消音中は null）
		/// </summary>
		public AudioSource PlaySE(SELabel label, float delay = 0)
		{
			// Once all channels are busy, a later call can recycle the returned source for another
			// sound, so a caller holding it may then be controlling that sound.
			return play(this.seChannels, this.seClips[(int)label], delay);
		}

		/// <summary>
		/// SE停止（fadeTime 秒で音量を下げてから止める）
		/// </summary>
		public void StopSE(AudioSource source, float fadeTime)
		{
			// Every channel is checked and matched by reference, so a source that no channel owns
			// stops nothing.
			foreach (Channel channel in this.seChannels)
			{
				if (channel.Source != source)
				{
					continue;
				}
				// A channel still waiting on a delayed start is not playing yet, so it is stopped
				// at once and its pending start is cleared instead of faded.
				if (0f < fadeTime && channel.Source.isPlaying)
				{
					stopFade(channel);
					channel.FadeOut = StartCoroutine(fadeOut(channel, fadeTime));
				}
				else
				{
					stop(channel);
				}
			}
		}

		/// <summary>
		/// ボイス再生（消音中は null）
		/// </summary>
		public AudioSource PlayVoice(VOICELabel label, float delay = 0)
		{
			return play(this.voiceChannels, this.voiceClips[(int)label], delay);
		}

		/// <summary>
		/// すべてのボイスを停止
		/// </summary>
		public void StopVoice()
		{
			foreach (Channel channel in this.voiceChannels)
			{
				stop(channel);
			}
		}

		/// <summary>
		/// 指定したボイスを停止
		/// </summary>
		public void StopVoice(VOICELabel label)
		{
			AudioClip clip = this.voiceClips[(int)label];
			foreach (Channel channel in this.voiceChannels)
			{
				// Each label has its own clip object, so every channel with that label stops,
				// including channels whose delayed start has not come yet.
				if (channel.Source.clip == clip)
				{
					stop(channel);
				}
			}
		}

		/// <summary>
		/// BGM再生（同じBGMが鳴っていればそのまま）
		/// </summary>
		public void PlayBGM(BGMLabel label)
		{
			AudioClip clip = this.bgmClips[(int)label];
			// A muted BGM also counts as playing here, so asking for the same track again neither
			// restarts it nor starts it while muted.
			if (this.bgmPlay && this.bgmSource.clip == clip)
			{
				return;
			}

			this.bgmPlay = true;
			this.bgmSource.clip = clip;
			this.bgmSource.volume = this.param.BGMVolume;
			// Synced here so that OnUpdate does not act on the same mute state again on the next
			// frame.
			this.bgmMute = this.param.Mute;
			if (this.bgmMute)
			{
				// The clip and bgmPlay are still recorded, so OnUpdate starts this track as soon
				// as Mute is cleared.
				this.bgmSource.Stop();
				return;
			}
			this.bgmSource.Play();
		}

		/// <summary>
		/// BGMを即停止
		/// </summary>
		public void StopImmediately()
		{
			// Cleared so that a later unmute in OnUpdate does not start the music again.
			this.bgmPlay = false;
			this.bgmSource.Stop();
		}

		private AudioSource play(Channel[] channels, AudioClip clip, float delay)
		{
			if (this.param.Mute)
			{
				return null;
			}

			Channel channel = getChannel(channels);
			// Cancels any fade and pending start left on the channel, so a recycled channel's old
			// sound is cut off before the new one is set up.
			stop(channel);

			// 呼び出し側が変えるので毎回戻す
			channel.Source.clip = clip;
			// A fade out lowers the volume and leaves it lowered, so the volume has to be put back
			// here as well.
			channel.Source.volume = 1f;
			channel.Source.pitch = 1f;
			channel.Source.panStereo = 0f;

			if (0f < delay)
			{
				// Example: delay 0.5 at Time.time 10 gives StartTime 10.5, and the first OnUpdate
				// at or after 10.5 plays it. A delay of 0 or less plays immediately.
				channel.StartTime = Time.time + delay;
			}
			else
			{
				channel.Source.Play();
			}
			return channel.Source;
		}

		// 空いているチャンネル（なければ一番古いもの）
		private Channel getChannel(Channel[] channels)
		{
			foreach (Channel channel in channels)
			{
				if (!channel.Source.isPlaying && channel.StartTime < 0f)
				{
					return channel;
				}
			}

			// 先頭を使い、最後尾へ回す
			Channel oldest = channels[0];
			// Example: with [A, B, C] all busy, A is returned and the array becomes [B, C, A], so
			// B is taken next. The order only changes when no channel is free.
			Array.Copy(channels, 1, channels, 0, channels.Length - 1);
			channels[channels.Length - 1] = oldest;
			return oldest;
		}

		private void updateChannels(Channel[] channels)
		{
			foreach (Channel channel in channels)
			{
				if (0f <= channel.StartTime && channel.StartTime <= Time.time)
				{
					channel.StartTime = -1f;
					channel.Source.Play();
				}
			}
		}

		private void stop(Channel channel)
		{
			stopFade(channel);
			// Also drops a delayed start that has not fired yet, so the stopped channel counts as
			// free again.
			channel.StartTime = -1f;
			channel.Source.Stop();
		}

		private void stopFade(Channel channel)
		{
			if (null != channel.FadeOut)
			{
				StopCoroutine(channel.FadeOut);
				channel.FadeOut = null;
			}
		}

		private IEnumerator fadeOut(Channel channel, float fadeTime)
		{
			// The fade starts from the current volume and falls linearly. With volume 0.8 and
			// fadeTime 2, the volume is 0.4 after 1 second.
			float volume = channel.Source.volume;
			for (float time = 0f; time < fadeTime; time += Time.deltaTime)
			{
				channel.Source.volume = volume * (1f - time / fadeTime);
				yield return null;
			}
			// The handle is cleared first so that a later stopFade does not try to stop a
			// coroutine that has already ended.
			channel.FadeOut = null;
			channel.Source.Stop();
		}

		private Channel[] createChannels(int count)
		{
			// At least one channel is always created, which getChannel relies on when it takes
			// channels[0].
			Channel[] channels = new Channel[Mathf.Max(1, count)];
			for (int i = 0; i < channels.Length; i++)
			{
				channels[i] = new Channel();
				channels[i].Source = this.gameObject.AddComponent<AudioSource>();
			}
			return channels;
		}

		// ラベル名の無音クリップ
		private AudioClip[] createClips(Type labelType)
		{
			string[] names = Enum.GetNames(labelType);
			AudioClip[] clips = new AudioClip[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				// Each clip is mono and not streamed, with a length in samples of clipLength times
				// clipFrequency.
				clips[i] = AudioClip.Create(names[i], (int)(this.clipLength * this.clipFrequency), 1, this.clipFrequency, false);
			}
			return clips;
		}
	}
}
