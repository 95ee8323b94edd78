/// <summary>
/// The active terrain's splat map holder; roadMap exports its splatmap as a track.
/// </summary>
[System.Serializable]
public class er3dSplatmap : track {
}
