/*
 * Keeps the folder history and breadcrumb path for a Blazor folder navigation bar. When the bound
 * CurrentFolder parameter arrives with a folder different from _previousFolder, that folder is
 * appended to the nested history and the ancestor path is rebuilt. Back, forward and
 * pick-from-history move only the history's selection index. They then report the chosen folder
 * through CurrentFolderChanged. Going to the parent records nothing in history directly. Because
 * it leaves _previousFolder unchanged, the parent folder is appended only if it later comes back
 * in through the parameter.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

/// <summary>
/// <para>Every Navigation Bar contains a stack of visited folders. Clicking
/// on the next or previous buttons will move forward or backward in the list without adding new entries.
/// Here (in the Blazor case) the stack is built directly in the component.</para>
/// </summary>
[SuppressMessage("ReSharper", "UseIndexFromEndExpression")]
public partial class FolderNavigationBar : RazorComponent
{
   #region Fields

   /// <summary>
   /// Path of CurrentFolder as returned by GetPath. UpdateAncestors refills this same list on every
   /// folder change, and it stays empty when the folder or its path is null.
   /// </summary>
   private readonly List<FolderItem> _ancestors = new();

   private readonly VisitedFolders _visited = new();
   /// <summary>
   /// Last folder that was accepted, either from the parameter or from a history move.
   /// OnParametersSet compares against it so that a value echoed back through binding is not
   /// appended again.
   /// </summary>
   private FolderItem? _previousFolder;

   #endregion

   #region Properties

   [Parameter]
   [EditorRequired]
   public required FolderItem CurrentFolder
   {
      get;
      set;
   }

   [Parameter]
   public EventCallback<FolderItem> CurrentFolderChanged
   {
      get;
      set;
   }

   private FolderItem? ParentFolder => CurrentFolder?.GetParentFolder();

   [MemberNotNullWhen(true, nameof(ParentFolder))]
   private bool CanGoToParent => ParentFolder is not null;

   #endregion

   #region Private

   protected override void OnParametersSet()
   {
      base.OnParametersSet();

      // An unchanged parameter on a re-render leaves both the history and the ancestors untouched.
      if (!Equals(CurrentFolder, _previousFolder))
      {
         _previousFolder = CurrentFolder;
         _visited.Add(CurrentFolder);
         UpdateAncestors();
      }
   }

   /// <summary>
   /// With addToVisited false (history moves), the folder is stored in _previousFolder so its echo
   /// is ignored. With true (parent), the field stays stale, so the next OnParametersSet with this
   /// folder appends it.
   /// </summary>
   private Task SetCurrentFolder(FolderItem folderItem, bool addToVisited = false)
   {
      if (!addToVisited)
      {
         _previousFolder = folderItem;
      }

      CurrentFolder = folderItem;
      UpdateAncestors();

      // Local state is updated before the callback, so the bar already shows the new folder even
      // if the owner never binds it back.
      return CurrentFolderChanged.InvokeAsync(folderItem);
   }

   private void UpdateAncestors()
   {
      _ancestors.Clear();
      _ancestors.AddRange(GetAncestors(CurrentFolder));
   }

   private Task GoToPrevious()
      => SetCurrentFolder(_visited.SelectPrevious())!;

   private Task GoToNext()
      => SetCurrentFolder(_visited.SelectNext())!;

   private Task GoToParent()
   {
      // Guarantees ParentFolder is non-null for the call below.
      Check.Property(CanGoToParent, nameof(CanGoToParent));

      return SetCurrentFolder(ParentFolder, true)!;
   }

   private Task GoToVisited(int index)
      => SetCurrentFolder(_visited.Select(index))!;

   /// <summary>
   /// Returns an empty list when the folder or its path is null.
   /// </summary>
   private static IList<FolderItem> GetAncestors(FolderItem? folder)
      => folder?.GetPath() ?? [];
   #endregion

   private static ITranslateString Nls => Tr<FolderNavigationBar>.Nls;

   private sealed class VisitedFolders
   {
      #region Fields

      private readonly List<FolderItem> _folders = new();

      #endregion

      #region  Properties

      /// <summary>
      /// Index of the current entry. Add moves it to the newest entry, and the other Select methods
      /// move it without changing the list.
      /// </summary>
      public int SelectedIndex { get; private set; }

      public bool IsEmpty => _folders.Count == 0;

      [MemberNotNullWhen(true, nameof(PreviousFolder))]
      public bool CanSelectPrevious => SelectedIndex > 0;

      [MemberNotNullWhen(true, nameof(NextFolder))]
      public bool CanSelectNext => _folders.Count > SelectedIndex + 1;

      public FolderItem? SelectedFolder => _folders.Count > 0 ? _folders[SelectedIndex] : null;

      public FolderItem? PreviousFolder => CanSelectPrevious ? _folders[SelectedIndex - 1] : null;

      public FolderItem? NextFolder => CanSelectNext ? _folders[SelectedIndex + 1] : null;

      #endregion

      #region Public

      public void Add(FolderItem folder)
      {
         _folders.Add(folder);
         // Entries after the old selection are kept, not cut off. For example, [A,B,C] at index 0
         // followed by Add(D) gives [A,B,C,D] at index 3.
         SelectedIndex = _folders.Count - 1;
      }

      public FolderItem SelectPrevious()
      {
         Check.Property(CanSelectPrevious, nameof(CanSelectPrevious));

         // The pre-decrement moves the index before reading, so from index 2 this returns entry 1
         // and leaves the selection on it.
         return _folders[--SelectedIndex];
      }

      public FolderItem SelectNext()
      {
         Check.Property(CanSelectNext, nameof(CanSelectNext));

         return _folders[++SelectedIndex];
      }

      public FolderItem Select(int index)
      {
         // Only the upper bound is checked here.
         Check.ArgumentRange(index < _folders.Count);

         SelectedIndex = index;

         return _folders[SelectedIndex];
      }

      public IEnumerable<(FolderItem Folder, int Index)> Enumerate()
      {
         // Yields newest first, pairing each folder with the index that Select expects.
         for (var idx = _folders.Count - 1; idx >= 0; idx--)
         {
            yield return (_folders[idx], idx);
         }
      }
      #endregion
   }
}
