/*
 * Widget titled Project Description that skips reloading while the injected project service has no
 * current project.
 */
using Framework.Core.Proj;
using Microsoft.AspNetCore.Components;

namespace Solvolia.Widget;

public partial class ProjDescriptionWidget : BaseWidget
{
	public override string Title { get => WidgetName; }
	public const string WidgetName = "Project Description";

	[Inject]
	internal IProjectServiceBase ProjSrv { get; set; } = null!;

	protected override bool CanReload()
	{
		return ProjSrv.CurrentProj is not null;
	}
}
