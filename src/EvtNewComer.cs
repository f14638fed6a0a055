/*
 * Holds a serializable newcomer period and link; IsNewComer checks GameTime.Now inclusively, and
 * HelpUrl returns webUrl unchanged.
 */
using System;

[Serializable]
public class EvtNewComer
{
    public GameTime startAt;
    public GameTime endAt;
    public string webUrl;

    public bool IsNewComer
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }

    public string HelpUrl { get { return webUrl; } }
}
