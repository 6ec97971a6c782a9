/// <summary>
/// A friendly-battle challenge from an alliance chat message. A battle config holding one is a
/// friendly challenge; an empty one only marks a friendly challenge replay.
/// </summary>
public class ChallengeMessage
{
}
