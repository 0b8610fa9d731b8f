/*
 * Feeds a folders-only tree into a DataTable. Root folders are read once from the file system, and
 * each node's children come from GetChildren using shared folders-only options. A user selection
 * is forwarded through SelectedFolderChanged. SelectFolderAsync and ExpandToFolderAsync let
 * callers drive the table to a folder by its path. SelectFolderAsync quietly does nothing while
 * _dataTable is null, whereas ExpandToFolderAsync fails its state check.
 */
using Lordatec.Framework;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

public partial class FolderTree : RazorComponent
{
   #region Fields

   /// <summary>
   /// Shared by every GetChildren call so that files never appear as tree nodes.
   /// </summary>
   private static readonly FolderEnumerationOptions Options = new()
   {
      ItemTypes = FileSystemItemTypes.FoldersOnly
   };


   private DataTable<FolderItem>? _dataTable;
   private List<FolderItem> _rootItems = new();

   #endregion

   #region Properties

   [Parameter]
   [EditorRequired]
   public required IFileSystem FileSystem { get; set; }

   [Parameter]
   public required FolderItem SelectedFolder { get; set; }

   [Parameter]
   public EventCallback<FolderItem> SelectedFolderChanged { get; set; }

   #endregion

   #region overrides

   /// <inheritdoc />
   protected override async Task OnParametersSetAsync()
   {
      await base.OnParametersSetAsync();

      // Could happen that more than once ListItems are getting rendered.
      if (_rootItems.Count > 0)
      {
         // The roots are loaded only once, so repeated parameter sets neither duplicate them nor
         // enumerate the file system again.
         return;
      }

      await foreach (var folderItem in FileSystem.EnumerateRootItemsAsync().OfType<FolderItem>())
      {
         _rootItems.Add(folderItem);
      }
   }
   #endregion

   #region Public

   public async Task SelectFolderAsync(FolderItem folder)
   {
      if (_dataTable is null)
      {
         return;
      }

      if (folder is not null)
      {
         // Scrolls to the folder's full path before selecting it, so that its ancestors are
         // brought into view first.
         await _dataTable.ScrollToItemAsync(folder.GetPath());
      }

      // Runs even for null, without scrolling.
      _dataTable.SelectItem(folder);
   }

   public async Task ExpandToFolderAsync(FolderItem folder)
   {
      Check.State(_dataTable is not null, "The component has not been rendered yet.");

      // The table is given the whole path to update before it refreshes.
      _dataTable.UpdateItem(folder.GetPath());
      await _dataTable.RefreshAsync();
   }

   #endregion

   private async Task OnSelectedFolderChanged(FolderItem folder)
   {
      // Null selections are dropped rather than reported to the owner.
      if (folder is not null)
      {
         await SelectedFolderChanged.InvokeAsync(folder);
      }
   }

   private IEnumerable<FolderItem> GetChildren(FolderItem parentItem)
   {
      return parentItem
         .EnumerateChildItems(Options)
         .OfType<FolderItem>();
   }
}
