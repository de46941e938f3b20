namespace Teltevex.Signage.Weather
{
	/// <summary>
	/// The feed layouts WeatherViewer and WeatherDay read, chosen from the feed's host.
	/// </summary>
	public enum WeatherTypes
	{
		BBC,
		WeatherBug,
		WXBug
	}
}
