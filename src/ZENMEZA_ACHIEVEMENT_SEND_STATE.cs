/// <summary>
/// Steps of an achievement send: none, offline, sending, waiting on UI, then success or failure.
/// </summary>
public enum ZENMEZA_ACHIEVEMENT_SEND_STATE
{
	NONE,
	OFFLINE_ON_SEND,
	SENDING,
	UI_WAITING,
	SEND_SUCCESS,
	SEND_FAILED,
}
