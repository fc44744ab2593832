using UnityEngine;

/// <summary>
/// Day and night on the scene's sun light.
/// </summary>
public class Weather : MonoBehaviour
{
    public Light Sun;
    public float DayIntensity = 1f;
    public float NightIntensity = 0.2f;

    public void Day()
    {
        Sun.intensity = DayIntensity;
    }

    public void Night()
    {
        Sun.intensity = NightIntensity;
    }
}
