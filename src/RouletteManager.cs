/*
 * Exposes how many roulettes to use, read through RemoteConfigWrapper on every access, with
 * Config.Default (count 4) passed in.
 */
using UnityEngine;

public class RouletteManager : MonoBehaviour
{
    public int RouletteCount
    {
        get { return GetConfig().RouletteCount; }
    }

    protected Config GetConfig()
    {
        return RemoteConfigWrapper.GetRouletteManagerConfig(Config.Default);
    }

    protected class Config
    {
        public static readonly Config Default = new Config();

        public int RouletteCount = 4;
    }
}
