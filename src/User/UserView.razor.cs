/*
 * Renders a user as a horizontal row: an avatar and, optionally, the name. Nothing renders when
 * User is null.
 */
using Solvolia.Utils;
using Framework.Core.Acc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvolia.User;

public class UserView : ComponentBase {
	[EditorRequired]
	[Parameter]
	public UserDTO User { get; set; }
	
	[Parameter]
	public bool ShowAvatar { get; set; } = true;

	[Parameter]
	public bool ShowName { get; set; }

	[Parameter]
	public int Size { get; set; } = 40;

	[Parameter]
	public Color Color { get; set; } = Color.Primary;

	[Parameter]
	public int? Space { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		if(User == null)
			return;
		builder.OpenComponent<MudStack>(0);
		builder.AddComponentParameter(1, "Row", true);
		builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => {
			// The avatar prefers the picture URL, then a rounded tile showing the uppercased first
			// letter of the name, then an empty tile. Size sets both pixel dimensions in every
			// case.
			if(ShowAvatar) {
				if(!string.IsNullOrEmpty(User.PictureUrl)) {
					content.OpenComponent<MudImage>(4);
					content.AddComponentParameter(5, "Class", "rounded-lg");
					content.AddComponentParameter(6, "Width", Size);
					content.AddComponentParameter(7, "Height", Size);
					content.AddComponentParameter(8, "ObjectFit", ObjectFit.Contain);
					content.AddComponentParameter(9, "Src", User.PictureUrl);
					content.CloseComponent();
				}
				else if(!string.IsNullOrEmpty(User.Name)) {
					content.OpenComponent<MudAvatar>(10);
					content.AddComponentParameter(11, "Style", $"width:{Size}px; height:{Size}px;");
					content.AddComponentParameter(12, "Rounded", true);
					content.AddComponentParameter(13, "Color", Color);
					// Name is known to be non-empty here, so its first character is in range.
					content.AddAttribute(14, "ChildContent", (RenderFragment)(initial => initial.AddContent(15, char.ToUpper(User.Name[0]))));
					content.CloseComponent();
				}
				else {
					content.OpenComponent<MudAvatar>(16);
					content.AddComponentParameter(17, "Style", $"width:{Size}px; height:{Size}px;");
					content.AddComponentParameter(18, "Rounded", true);
					content.AddComponentParameter(19, "Color", Color);
					content.CloseComponent();
				}
			}
			// ShowName defaults to false, so by default only the avatar shows.
			if(ShowName) {
				string sClass = string.Empty;
				// Space maps to a left-margin class: -2 gives "ml-n2", 3 gives "ml-3", and null
				// leaves the class empty.
				if(Space.HasValue)
					sClass = Space.Value < 0 ? $"ml-n{-Space.Value}" : $"ml-{Space.Value}";
				content.OpenComponent<MudText>(20);
				content.AddComponentParameter(21, "Class", sClass);
				content.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, User.Name)));
				content.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}
}
