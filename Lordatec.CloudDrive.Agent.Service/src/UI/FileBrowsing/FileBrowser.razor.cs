/*
 * Combines a folder navigation bar, a folder tree and a folder view into one picker, and exposes
 * the selection through the two-way SelectedItem parameter. It keeps three pieces of state in
 * step: the tree folder, the view selection, and CurrentFolder, which the bar and view display.
 * SelectedItem seeds this state only once; after that, user actions funnel through
 * SetSelectedItem, which notifies the parent and then syncs the tree. The tree and view references
 * are captured while rendering, so calls into them depend on a completed render.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

public class FileBrowser : RazorComponent
{
	private FolderItem? _selectedTreeItem;
	private FileSystemItem? _selectedViewItem;
	private FolderTree? _folderTree;
	private FolderView? _folderView;
	/// <summary>
	/// Makes seeding in OnParametersSet happen once, so later parameter updates from the parent do
	/// not overwrite the browser's own navigation state.
	/// </summary>
	private bool _initializedFromParams;

	[Parameter] [EditorRequired] public required IFileSystem FileSystem { get; set; }
	[Parameter] public required FileSystemItem SelectedItem { get; set; }
	[Parameter] public EventCallback<FileSystemItem> SelectedItemChanged { get; set; }
	[Parameter] public FileSystemItemTypes ItemTypes { get; set; }

	public FolderItem CurrentFolder { get; private set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<ColumnLayout>(0);
		builder.AddMultipleAttributes(1, AdditionalAttributes);
		builder.AddComponentParameter(2, "Id", Id);
		builder.AddComponentParameter(3, "class", "file-browser " + AdditionalClasses);
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(columnBuilder =>
		{
			columnBuilder.OpenComponent<FolderNavigationBar>(5);
			columnBuilder.AddComponentParameter(6, "CurrentFolder", CurrentFolder);
			columnBuilder.AddComponentParameter(7, "CurrentFolderChanged", EventCallback.Factory.Create<FolderItem>(this, OnFolderChanged));
			columnBuilder.CloseComponent();
			columnBuilder.AddMarkupContent(8, "\r\n   ");
			columnBuilder.OpenComponent<Divider>(9);
			columnBuilder.AddComponentParameter(10, "class", "file-browser-divider");
			columnBuilder.CloseComponent();
			columnBuilder.AddMarkupContent(11, "\r\n   ");
			columnBuilder.OpenComponent<SplitLayout>(12);
			columnBuilder.AddComponentParameter(13, "class", "file-browser-split-layout dd-fill dd-full-width");
			columnBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(splitBuilder =>
			{
				splitBuilder.OpenComponent<FolderTree>(15);
				splitBuilder.AddComponentParameter(16, "FileSystem", FileSystem);
				splitBuilder.AddComponentParameter(17, "SelectedFolder", _selectedTreeItem);
				splitBuilder.AddComponentParameter(18, "SelectedFolderChanged", EventCallback.Factory.Create<FolderItem>(this, OnTreeItemChanged));
				splitBuilder.AddComponentParameter(19, "FullHeight", true);
				splitBuilder.AddComponentParameter(20, "style", "width: 50%; " + TreeStyle);
				splitBuilder.AddComponentReferenceCapture(21, reference => _folderTree = (FolderTree)reference);
				splitBuilder.CloseComponent();
				splitBuilder.AddMarkupContent(22, "\r\n      ");
				splitBuilder.OpenComponent<FolderView>(23);
				splitBuilder.AddComponentParameter(24, "Folder", CurrentFolder);
				splitBuilder.AddComponentParameter(25, "FolderChanged", EventCallback.Factory.Create<FolderItem>(this, OnFolderChanged));
				splitBuilder.AddComponentParameter(26, "FileSystem", FileSystem);
				splitBuilder.AddComponentParameter(27, "ItemTypes", ItemTypes);
				splitBuilder.AddComponentParameter(28, "SelectedItem", _selectedViewItem);
				splitBuilder.AddComponentParameter(29, "SelectedItemChanged", EventCallback.Factory.Create<FileSystemItem>(this, OnViewItemChanged));
				splitBuilder.AddComponentParameter(30, "FullHeight", true);
				splitBuilder.AddComponentParameter(31, "style", "width: 50%");
				splitBuilder.AddComponentReferenceCapture(32, reference => _folderView = (FolderView)reference);
				splitBuilder.CloseComponent();
			}));
			columnBuilder.CloseComponent();
			columnBuilder.AddMarkupContent(33, "\r\n   ");
			columnBuilder.AddContent(34, ChildContent);
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Creates the folder inside CurrentFolder, refreshes the view and highlights the new folder
	/// there, and expands the tree to it. It then publishes the folder as SelectedItem, which also
	/// selects it in the tree. The view reference must already be captured.
	/// </summary>
	public async Task CreateFolderAsync(string folderName)
	{
		FolderItem newFolder = await FileSystem.CreateFolderAsync(CurrentFolder, folderName);

		Check.State(_folderView != null);
		_folderView!.Refresh();
		_selectedViewItem = newFolder;

		if (_folderTree is not null)
		{
			await _folderTree.ExpandToFolderAsync(newFolder);
		}

		await SetSelectedItem(newFolder, true);
		StateHasChanged();
	}

	private string TreeStyle
	{
		// While the view holds a selection, the tree's selected background and border variables
		// are swapped for primary-color shades.
		get => _selectedViewItem != null ? TreeSynchedStyle : "";
	}

	private const string TreeSynchedStyle = "--dd-background-selected: var(--dd-primary-color-800); --dd-border-selected: var(--dd-primary-color-200) solid var(--dd-border-width-selected);";

	#region Initialization
	protected override void OnParametersSet()
	{
		base.OnParametersSet();

		if (!_initializedFromParams)
		{
			// A folder with a parent opens that parent and highlights the folder in the view. A
			// root folder is opened itself, with no view highlight. A file opens its parent and
			// highlights the file.
			if (SelectedItem is FolderItem selectedFolder)
			{
				FolderItem? parentFolder = SelectedItem.GetParentFolder();
				_selectedTreeItem = selectedFolder;
				_selectedViewItem = parentFolder == null ? null : selectedFolder;
				CurrentFolder = parentFolder ?? selectedFolder;
			}
			else
			{
				_selectedTreeItem = SelectedItem.GetParentFolder();
				_selectedViewItem = SelectedItem;
				CurrentFolder = _selectedTreeItem!;
			}

			_initializedFromParams = true;
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);

		if (firstRender)
		{
			// The tree reference exists only once a render has completed, so the initial tree
			// selection is applied here rather than in OnParametersSet.
			await SelectFolder(_selectedTreeItem);
		}
	}

	private async Task SelectFolder(FolderItem? folder)
	{
		if (folder == null)
		{
			return;
		}

		// Waits 100 ms before selecting. If the tree is still null afterwards, nothing happens.
		await Task.Delay(100);

		if (_folderTree is not null)
		{
			await _folderTree.SelectFolderAsync(folder);
		}
	}
	#endregion

	#region UI actions
	private async Task OnTreeItemChanged(FolderItem folder)
	{
		if (folder == _selectedTreeItem)
		{
			return;
		}

		CurrentFolder = folder;
		_selectedTreeItem = folder;
		// A new tree folder replaces the view contents, so the view highlight is dropped and the
		// folder itself becomes SelectedItem.
		_selectedViewItem = null;

		await SetSelectedItem(_selectedTreeItem);
	}

	private async Task OnViewItemChanged(FileSystemItem? item)
	{
		if (item == _selectedViewItem)
		{
			return;
		}

		_selectedViewItem = item;

		// Clearing the view selection falls back to the tree folder as SelectedItem.
		await SetSelectedItem(_selectedViewItem != null ? _selectedViewItem : _selectedTreeItem!, false);
	}

	private async Task OnFolderChanged(FolderItem folder)
	{
		CurrentFolder = folder;
		await SetSelectedItem(folder);
	}

	private async Task SetSelectedItem(FileSystemItem item, bool switchCurrentFolder = true)
	{
		// An unchanged item raises no SelectedItemChanged and triggers no tree update.
		if (item == SelectedItem)
		{
			return;
		}

		SelectedItem = item;

		await SelectedItemChanged.InvokeAsync(SelectedItem);

		await SelectFolderInTree(SelectedItem);
	}

	private async Task<FolderItem> SelectFolderInTree(FileSystemItem item)
	{
		// A file maps to its parent folder and a folder maps to itself, because the tree selects
		// only folders.
		FolderItem? folder = item as FolderItem ?? item.GetParentFolder();
		Check.State(folder != null, "Every file system item must be a folder itself or must have a parent folder");

		if (_folderTree == null)
		{
			return folder!;
		}

		// The field is set before the tree call. If the tree then reports the change through
		// SelectedFolderChanged, OnTreeItemChanged sees an equal folder and returns early.
		if (folder != _selectedTreeItem)
		{
			_selectedTreeItem = folder;
			await _folderTree.SelectFolderAsync(folder!);
		}

		// Re-renders so TreeStyle and the tree's SelectedFolder parameter reflect the new
		// selection.
		StateHasChanged();

		return folder!;
	}
	#endregion
}
