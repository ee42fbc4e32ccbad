/// <summary>
/// Movement settings a MovementDetails can name; no script reads any yet.
/// </summary>
[System.Serializable]
public class MovementStyle
{
}
