/// <summary>
/// The terrain that a splat map is imported from; roadMap reads its splatText as a track.
/// </summary>
[System.Serializable]
public class importTerrain : track {
}
