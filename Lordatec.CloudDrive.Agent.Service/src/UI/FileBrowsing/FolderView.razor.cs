/*
 * Lists a folder's child items, filtered by ItemTypes. It reloads only when the Folder parameter
 * differs from the last folder loaded, or when Refresh is called. Double-clicking a folder
 * navigates into it locally: it replaces Folder, clears the selection and reloads. Then it raises
 * FolderChanged, followed by SelectedItemChanged with null. Files ignore double-clicks.
 * GetEmptyText chooses the message for an empty list according to ItemTypes.
 */
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

public partial class FolderView : RazorComponent
{
   #region Fields

   private readonly List<FileSystemItem> _items = new();
   /// <summary>
   /// Folder whose children are currently in _items, used to skip reloading on re-renders with the
   /// same folder.
   /// </summary>
   private FileSystemItem? _previousFolder;

   #endregion

   #region Parameters

   [Parameter]
   [EditorRequired]
   public required IFileSystem FileSystem { get; set; }

   [Parameter]
   [EditorRequired]
   public required FolderItem Folder { get; set; }

   [Parameter]
   public EventCallback<FolderItem> FolderChanged { get; set; }

   [Parameter]
   public FileSystemItemTypes ItemTypes { get; set; }

   [Parameter]
   public string? SearchPattern { get; set; }

   [Parameter]
   public FileSystemItem? SelectedItem { get; set; }

   [Parameter]
   public EventCallback<FileSystemItem?> SelectedItemChanged { get; set; }

   #endregion

   #region Public

   /// <summary>
   /// Re-reads the current folder even when it has not changed, for example after items were added
   /// or removed elsewhere.
   /// </summary>
   public void Refresh()
      => LoadItems();

   #endregion

   #region overrides

   /// <inheritdoc />
   protected override void OnParametersSet()
   {
      base.OnParametersSet();

      if (!Equals(Folder, _previousFolder))
      {
         LoadItems();
         // This is recorded only after loading succeeds, so if LoadItems throws, the next
         // parameter set tries again.
         _previousFolder = Folder;
      }
   }
   #endregion

   private void LoadItems()
   {
      _items.Clear();
      // The list is cleared and refilled in place. New options are built for each load, so a
      // changed ItemTypes applies on the next reload.
      _items.AddRange(Folder.EnumerateChildItems(BuildOptions()));
   }

   private FolderEnumerationOptions BuildOptions()
      => new()
      {
         ItemTypes = ItemTypes,
         SearchPattern = null
      };

   private async Task OnDoubleClick(FileSystemItem item)
   {
      if (item is not FolderItem folderItem)
      {
         return;
      }

      Folder = folderItem;
      // The selection is cleared because the previously selected item belongs to the folder that
      // was just left.
      SelectedItem = null;
      LoadItems();
      await FolderChanged.InvokeAsync(Folder);
      await SelectedItemChanged.InvokeAsync(SelectedItem);
   }

   private static ITranslateString Nls => Tr<FolderView>.Nls;

   private string GetEmptyText()
   {
      switch (ItemTypes)
      {
         case FileSystemItemTypes.All:
            return Nls["This directory is empty."];
         case FileSystemItemTypes.FoldersOnly:
            return Nls["This directory has no subdirectories."];
         case FileSystemItemTypes.FilesOnly:
            return Nls["This directory contains no files."];
         default:
            // Any ItemTypes value other than the three listed throws instead of producing text.
            throw new ArgumentOutOfRangeException();
      }
   }
}
