// Location 3 is the one that shows the player's own photo.
public enum Locations
{
    USER_TEXTURE = 3
}
