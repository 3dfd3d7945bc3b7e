/// <summary>
/// An item in the FB leaderboard standings
/// </summary>
public class LeaderboardItem : IMultiSerializable
{
  #region Properties
  public PlayerSocial Player
  {
    get { return player; }
  }

  public int Rank
  {
    get { return rank; }
  }

  public int Points
  {
    get { return points; }
  }
  #endregion

  #region Marshaling
  // --------------------------------------------------------------------------
  // Encode
  //
  // --------------------------------------------------------------------------
  public void Encode(IEncoder coder)
  {
    // These keys must match the ones Decode reads. The cast to IEncodable picks that Add overload
    // for the player.
    coder.Add("rank", rank);
    coder.Add("points", points);
    coder.Add("player", (IEncodable)player);
  }


  // --------------------------------------------------------------------------
  // Decode 
  //
  // --------------------------------------------------------------------------
  public bool Decode(IDecoder coder)
  {
    // A missing rank or points value falls back to 0.
    coder.Get("rank", out rank, 0);
    coder.Get("points", out points, 0);

    coder.Get<PlayerSocial>("player", ref player);

    // The result is always true, whatever the Get calls found.
    return true;
  }
  #endregion


  #region Data
  // Player
  private PlayerSocial player;

  private int rank; 
  private int points;     // total point score for player from friends
  #endregion

}
