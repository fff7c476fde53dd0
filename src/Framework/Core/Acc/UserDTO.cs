/*
 * Holds a user's name and picture URL as plain settable values.
 */
namespace Framework.Core.Acc;

public class UserDTO
{
	public string? Name { get; set; }
	public string? PictureUrl { get; set; }
}
