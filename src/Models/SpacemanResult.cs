/*
 * Declares a model class with no members of its own.
 */
namespace Garvilix.Ms.Generic2.Models
{
    public class SpacemanResult
    {
    }
}
