/*
 * Shows a modal dialog where the user types a file name for a file in FolderPath, with a read-only
 * preview of the combined path. The name lives in a private edit model, and the model's validity
 * enables both the save button and the Enter key. Cancel, the dialog's close request and the save
 * button each set IsOpen to false and raise IsOpenChanged first. Only then do they raise OnCancel
 * or OnSave; OnSave receives the bare name, not the full path.
 */
using System.Linq.Expressions;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Lordatec.Framework.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

public class EditFileNameDialog : Framework.Presentation.Razor.RazorComponent
{
	/// <summary>
	/// Created once per component instance, so the typed text survives re-renders of the dialog.
	/// </summary>
	private FileNameModel _fileName = new();

	[Parameter] [EditorRequired] public required RenderFragment Header { get; set; }
	[Parameter] [EditorRequired] public required string FolderPath { get; set; }
	[Parameter] [EditorRequired] public required string SaveButtonLabel { get; set; }
	[Parameter] public EventCallback<string> OnSave { get; set; }
	[Parameter] public EventCallback OnCancel { get; set; }
	[Parameter] public bool IsOpen { get; set; } = true;
	[Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
	/// <summary>
	/// Preview for the read-only field: FolderPath "C:\Docs" with name "a.txt" gives
	/// "C:\Docs\a.txt". While the name is empty, Path.Combine returns FolderPath unchanged.
	/// </summary>
	private string FullPath => Path.Combine(FolderPath, _fileName.Value);

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// The integer arguments are Blazor sequence numbers that the renderer diffs by, so each
		// must stay constant for its call site.
		builder.OpenComponent<Dialog>(0);
		builder.AddMultipleAttributes(1, AdditionalAttributes);
		builder.AddComponentParameter(2, "Id", Id);
		builder.AddComponentParameter(3, "IsModal", true);
		builder.AddComponentParameter(4, "IsOpen", IsOpen);
		// Closing the dialog through its own close request runs the same path as the Cancel
		// button.
		builder.AddComponentParameter(5, "CloseRequest", EventCallback.Factory.Create(this, Cancel));
		builder.AddComponentParameter(6, "class", "edit-file-name-dialog " + AdditionalClasses);
		builder.AddAttribute(7, "Header", (RenderFragment)(headerBuilder => headerBuilder.AddContent(8, Header)));
		builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialogBuilder =>
		{
			dialogBuilder.OpenComponent<Page>(10);
			dialogBuilder.AddComponentParameter(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
			dialogBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(pageBuilder =>
			{
				pageBuilder.AddContent(13, ChildContent);
				pageBuilder.AddMarkupContent(14, "\r\n\t\t\t\t");
				pageBuilder.OpenComponent<InputForm>(15);
				pageBuilder.AddComponentParameter(16, "Model", _fileName);
				pageBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(formBuilder =>
				{
					formBuilder.OpenComponent<FormLayout>(18);
					formBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(layoutBuilder =>
					{
						layoutBuilder.OpenComponent<FileField>(20);
						layoutBuilder.AddComponentParameter(21, "Label", "Name:");
						layoutBuilder.AddComponentParameter(22, "AutoFocus", true);
						layoutBuilder.AddComponentParameter(23, "FullWidth", true);
						layoutBuilder.AddComponentParameter(24, "Value", _fileName.Value);
						// Each value change goes through the model setter, which calls
						// NotifyChanges. The callback has this component as receiver, so FullPath
						// and CanSave are read again on the following render.
						layoutBuilder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _fileName.Value = value));
						layoutBuilder.AddComponentParameter(26, "ValueExpression", (Expression<Func<string>>)(() => _fileName.Value));
						layoutBuilder.CloseComponent();
						layoutBuilder.AddMarkupContent(27, "\r\n\t\t\t\t\t\t");
						layoutBuilder.OpenComponent<DirectoryField>(28);
						layoutBuilder.AddComponentParameter(29, "Label", "Full path:");
						layoutBuilder.AddComponentParameter(30, "IsReadOnly", true);
						layoutBuilder.AddComponentParameter(31, "Value", FullPath);
						layoutBuilder.CloseComponent();
					}));
					formBuilder.CloseComponent();
				}));
				pageBuilder.CloseComponent();
			}));
			dialogBuilder.AddAttribute(32, "Footer", (RenderFragment)(footerBuilder =>
			{
				footerBuilder.OpenComponent<Toolbar>(33);
				footerBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(toolbarBuilder =>
				{
					toolbarBuilder.OpenComponent<Fill>(35);
					toolbarBuilder.CloseComponent();
					toolbarBuilder.AddMarkupContent(36, "\r\n\t\t\t\t\t");
					toolbarBuilder.OpenComponent<Button>(37);
					toolbarBuilder.AddComponentParameter(38, "Click", EventCallback.Factory.Create(this, Cancel));
					toolbarBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(40, Nls["Cancel"])));
					toolbarBuilder.CloseComponent();
					toolbarBuilder.AddMarkupContent(41, "\r\n\t\t\t\t\t");
					toolbarBuilder.OpenComponent<Button>(42);
					toolbarBuilder.AddComponentParameter(43, "Click", EventCallback.Factory.Create(this, Save));
					// The same CanSave check gates the Enter key in OnKeyDown.
					toolbarBuilder.AddComponentParameter(44, "IsEnabled", CanSave);
					toolbarBuilder.AddComponentParameter(45, "IsPrimary", true);
					toolbarBuilder.AddAttribute(46, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(47, SaveButtonLabel)));
					toolbarBuilder.CloseComponent();
				}));
				footerBuilder.CloseComponent();
			}));
			dialogBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Closes first and reports cancellation second, so a parent bound to IsOpen already sees the
	/// dialog closed when OnCancel runs.
	/// </summary>
	private async Task Cancel()
	{
		IsOpen = false;
		await IsOpenChanged.InvokeAsync(IsOpen);

		await OnCancel.InvokeAsync();
	}

	private async Task Save()
	{
		// Validity is checked again because Save is reachable from both the button and the Enter
		// key.
		Check.Property(CanSave, nameof(CanSave));

		IsOpen = false;
		await IsOpenChanged.InvokeAsync(IsOpen);

		await OnSave.InvokeAsync(_fileName.Value);
	}

	private async Task OnKeyDown(KeyboardEventArgs args)
	{
		// Any other key, or Enter while the name is invalid, does nothing.
		if (args.Key == "Enter" && CanSave)
		{
			await Save();
		}
	}

	private bool CanSave => _fileName.IsValid;

	/// <summary>
	/// Single-field edit model. CanSave reads its IsValid, which the base class derives from the
	/// rules declared on Value.
	/// </summary>
	private class FileNameModel : Framework.Presentation.EditModel
	{
		/// <summary>
		/// Starts as an empty string, so FullPath and the field have a value before any input.
		/// </summary>
		private string _value = string.Empty;

		[IsValidFileName]
		[IsRequired]
		public string Value
		{
			get => _value;
			set
			{
				_value = value;
				NotifyChanges();
			}
		}
	}

	/// <summary>
	/// Translator for this component's fixed texts, such as the Cancel label. The save label comes
	/// from the caller instead.
	/// </summary>
	private static ITranslateString Nls => Tr<EditFileNameDialog>.Nls;
}
