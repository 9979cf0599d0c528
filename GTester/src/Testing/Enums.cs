/*
 * Choices for an item's image: its load state and placement.
 */
namespace GTester.Testing
{
    public enum ImageStatus { NoImage, Loading, Ready, Error }
    public enum ImagePosition { Top, Bottom, Left, Right }
}
