/*
 * Plays sound effects on one shared AudioSource, a looping countdown on a second, looping results
 * music on a third, and one looping source per music layer. Awake creates the three fixed sources;
 * Start creates the layer sources from music_layers and then applies the profile's music and
 * effects settings. Update fades each layer a step per frame towards the volume set by the
 * intensity and the music setting, while SetMusicIntensity with immediate and SetMusicEnabled jump
 * there in one step. Turning music off also stops the results music, and turning effects off stops
 * the effect and countdown sources.
 */
using UnityEngine;

/// <summary>
/// Plays the game's music and sound effects through its own AudioSources. The clips are set by the
/// scene. The in-game music is layered: intensity N plays the first N layers of music_layers.
/// </summary>
public class AudioController : Singleton<AudioController>
{
	public delegate void ResultsMusicEvent();
	/// <summary>
	/// Raised only when the results music actually starts or stops; calls that return early raise
	/// nothing.
	/// </summary>
	public event ResultsMusicEvent OnBrandCampaignResultsMusicStarted;
	public event ResultsMusicEvent OnBrandCampaignResultsMusicStopped;

	public AudioClip menu_button_click;
	public AudioClip back_button_click;
	public AudioClip letter_click;
	public AudioClip letter_bubble;
	public AudioClip correct;
	public AudioClip wrong;
	public AudioClip bonus;
	public AudioClip game_over;
	public AudioClip game_over_score;
	public AudioClip game_over_high_score;
	public AudioClip countdown_loop;
	public AudioClip[] music_layers = new AudioClip[0];
	public float music_fade_time = 1.0f;

	// Set by the brand campaign; played on the results screen
	public AudioClip brand_campaign_results_music;

	AudioSource m_sfxSource;
	AudioSource m_countdownSource;
	AudioSource m_resultsMusicSource;
	AudioSource[] m_musicSources;

	bool m_musicEnabled = true;
	bool m_sfxEnabled = true;
	int m_musicIntensity = 0;

	void Awake()
	{
		m_sfxSource = gameObject.AddComponent<AudioSource>();
		m_countdownSource = gameObject.AddComponent<AudioSource>();
		m_countdownSource.loop = true;
		m_resultsMusicSource = gameObject.AddComponent<AudioSource>();
		m_resultsMusicSource.loop = true;
	}

	void Start()
	{
		// Layer sources are made only here, so music_layers must be set before Start, and later
		// changes to the array add no sources.
		m_musicSources = new AudioSource[ music_layers.Length ];
		for ( int i = 0; i < music_layers.Length; ++i )
		{
			m_musicSources[i] = gameObject.AddComponent<AudioSource>();
			m_musicSources[i].clip = music_layers[i];
			m_musicSources[i].loop = true;
			m_musicSources[i].volume = 0.0f;
		}

		ProfileManager profile_manager = Singleton<ProfileManager>.Instance;
		SetMusicEnabled( !profile_manager.GetMusicDisabled() );
		SetSfxEnabled( !profile_manager.GetSFXDisabled() );
	}

	void Update()
	{
		// With a fade time of 1.0 at 30 frames a second, each layer moves about 0.033 per frame
		// and takes 30 frames to go from 0 to 1. Max keeps a zero or negative fade time from
		// dividing by zero.
		UpdateMusicLayers( Time.deltaTime / Mathf.Max( music_fade_time, 0.001f ) );
	}

	// Moves each layer's volume towards its target by at most max_step; the layers play while the
	// music is on and above intensity 0. The layer sources exist from Start, once the scene has set
	// music_layers
	void UpdateMusicLayers( float max_step )
	{
		if ( m_musicSources == null )
			return;

		bool playing = m_musicEnabled && m_musicIntensity > 0;
		for ( int i = 0; i < m_musicSources.Length; ++i )
		{
			AudioSource source = m_musicSources[i];
			float target = ( playing && i < m_musicIntensity ) ? 1.0f : 0.0f;
			// Clamping the target into a window around the current volume limits the change:
			// volume 0.5 with step 0.1 goes to 0.6 towards 1, or to 0.4 towards 0.
			source.volume = Mathf.Clamp( target, source.volume - max_step, source.volume + max_step );

			// While music plays, every layer source keeps playing, those above the intensity at
			// volume 0. A source stops only once music is off and its volume has faded to 0.
			if ( playing && !source.isPlaying )
			{
				source.Play();
			}
			else if ( !playing && source.isPlaying && source.volume <= 0.0f )
			{
				source.Stop();
			}
		}
	}

	void PlaySfx( AudioClip clip )
	{
		// One source serves every effect, so a new effect cuts off the one still playing.
		if ( !m_sfxEnabled || clip == null )
			return;

		m_sfxSource.clip = clip;
		m_sfxSource.Play();
	}

	public void PlayMenuButtonClick()		{ PlaySfx( menu_button_click ); }
	public void PlayBackButtonClick()		{ PlaySfx( back_button_click ); }
	public void PlayLetterClick()			{ PlaySfx( letter_click ); }
	public void PlayLetterBubble()			{ PlaySfx( letter_bubble ); }
	public void PlayCorrect()				{ PlaySfx( correct ); }
	public void PlayWrong()					{ PlaySfx( wrong ); }
	public void PlayBonus()					{ PlaySfx( bonus ); }
	public void PlayGameOver()				{ PlaySfx( game_over ); }
	public void PlayGameOverScoreClip()		{ PlaySfx( game_over_score ); }
	public void PlayGameOverHighScoreClip()	{ PlaySfx( game_over_high_score ); }

	public void StartCountdownLoop()
	{
		if ( !m_sfxEnabled || countdown_loop == null )
			return;

		m_countdownSource.clip = countdown_loop;
		m_countdownSource.Play();
	}

	public void EndCountdownLoop()
	{
		m_countdownSource.Stop();
	}

	/// <summary>
	/// Sets how many music layers play (0 is silence); immediate skips the fade.
	/// </summary>
	public void SetMusicIntensity( int intensity, bool immediate )
	{
		m_musicIntensity = intensity;
		if ( immediate )
		{
			// A step of 1.0 moves each volume straight to 0 or 1. Before Start there are no layer
			// sources, and only the stored intensity takes effect later.
			UpdateMusicLayers( 1.0f );
		}
	}

	public void PlayResultsMusic()
	{
		// The isPlaying check keeps repeated calls from restarting the track or raising the event
		// again.
		if ( !m_musicEnabled || brand_campaign_results_music == null || m_resultsMusicSource.isPlaying )
			return;

		m_resultsMusicSource.clip = brand_campaign_results_music;
		m_resultsMusicSource.Play();

		if ( OnBrandCampaignResultsMusicStarted != null )
			OnBrandCampaignResultsMusicStarted();
	}

	public void StopResultsMusic()
	{
		if ( !m_resultsMusicSource.isPlaying )
			return;

		m_resultsMusicSource.Stop();

		if ( OnBrandCampaignResultsMusicStopped != null )
			OnBrandCampaignResultsMusicStopped();
	}

	public void SetMusicEnabled( bool is_enabled )
	{
		m_musicEnabled = is_enabled;
		if ( !is_enabled )
		{
			StopResultsMusic();
		}
		// A step of 1.0 applies the change at once rather than fading.
		UpdateMusicLayers( 1.0f );
	}

	public void SetSfxEnabled( bool is_enabled )
	{
		m_sfxEnabled = is_enabled;
		if ( !is_enabled )
		{
			m_sfxSource.Stop();
			EndCountdownLoop();
		}
	}

	public bool IsSFXEnabled()
	{
		return m_sfxEnabled;
	}
}
