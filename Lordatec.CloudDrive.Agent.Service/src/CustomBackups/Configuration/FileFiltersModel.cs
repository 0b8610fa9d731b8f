/*
 * Lets the user edit exclude filters for a backup source directory as multi-line text, turns them
 * into a normalized list, and can run a background test that walks the source directory and counts
 * the files that are included and excluded. Setting the text or the toggle calls ValidateFilters,
 * which rebuilds the filter list and the error, and then recomputes the recommendations from
 * FilterTestCases. FilterTestCases remembers, per source path and per sorted filter set, whether a
 * test produced a warning. InitializeSourcePath must run before validation or a test with filters
 * enabled, because normalization and the tested-case lookup both check that a source path is set.
 * Filters are stored joined by Path.PathSeparator and shown one per line.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Validation;
using Microsoft.Extensions.FileSystemGlobbing;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class FileFiltersModel:EditModel,ConfigureBackupModel.IPage,IInterceptValidation,ConfigureBackupModel.INormalizable
{
	/// <summary>
	/// Separator for the editable text: the constructor turns stored path separators into it, and
	/// NormalizeData joins the normalized filters with it.
	/// </summary>
	public const char LineBreak='\n';
    
	public string ExcludeFilterText
	{
		get=>_excludeFilterText;
		set{
			// Fails when filters are disabled, so the text can only change while the filter box is
			// active.
			Check.State(_useExcludeFilters,"We should not be able to change the filter text");
			_excludeFilterText=value;
            
			// Order matters: ValidateFilters rebuilds _excludeFilters before GetRecommendation
			// looks that list up among the tested cases.
			ValidateFilters();
			UpdateTestRecommendation();
		}
	}

	public bool UseExcludeFilters
	{
		get=>_useExcludeFilters;
		set
		{
			_useExcludeFilters=value;

			ValidateFilters();
			UpdateTestRecommendation();
			if(_useExcludeFilters) FocusExcludeFilterText.Invoke();
		}
	}

	/// <summary>
	/// Recomputes both flags from the tested cases and then notifies the view, since both
	/// properties are marked IgnoreChanges.
	/// </summary>
	private void UpdateTestRecommendation()
	{
		(IsTestRecommended,IsProceedingRecommended)=GetRecommendation();
		NotifyChanges();
	}

	/// <summary>
	/// Normalized filters from the last ValidateFilters, with case-insensitive duplicates removed;
	/// this list is empty while filters are disabled.
	/// </summary>
	private readonly List<string> _excludeFilters=new();
	private string? _sourcePath;
	private bool _useExcludeFilters;
	private string _excludeFilterText;
    
	public string GetExcludeFilters()
	{
		return GetExcludeFiltersIntern(_excludeFilters);
	}

	private static string GetExcludeFiltersIntern(IReadOnlyList<string> excludeFilters)
	{
		// For example, ["bin","obj"] becomes "bin;obj" on Windows, where Path.PathSeparator is
		// ';'.
		return string.Join(Path.PathSeparator,excludeFilters);
	}

	/// <summary>
	/// Only one test can run at a time, and a non-null _testCts under the lock marks it. The
	/// filters are copied first, so edits made during the run do not change what is tested, and the
	/// result is recorded against that snapshot.
	/// </summary>
	public async Task StartTest()
	{
		Check.Property(CanTest,nameof(CanTest));
		Check.State(_sourcePath!=null,"We are not initialized yet");

		LastTestResult=null;
		CancellationTokenSource cts;
		lock(this)
		{
			Check.State(_testCts==null,"We are testing now");
			cts=_testCts=new CancellationTokenSource();
		}

		NotifyChanges();

		var excludeFilters=_excludeFilters.ToArray();
		try
		{
			// The task gets CancellationToken.None, so cancellation comes only from cts.Token
			// inside the walk and arrives as the OperationCanceledException caught below.
			var testResult=await Task.Run(()=>TestFiltersIntern(_sourcePath,excludeFilters,cts.Token),CancellationToken.None);
			LastTestResult=testResult;
			_testedCases.AddOrUpdate(excludeFilters,testResult.HasWarning);
			(IsTestRecommended,IsProceedingRecommended)=GetRecommendation();

			if(_useExcludeFilters && testResult.HasWarning) FocusExcludeFilterText.Invoke();
			else FocusStartTest.Invoke();
		}
		catch(OperationCanceledException)
		{}
		finally
		{
			// Clears the field only if it still belongs to this run, because StopTestIfRunning may
			// already have cleared it and a newer test may own it.
			lock(this) if(_testCts==cts) _testCts=null;
			cts.Dispose();
			NotifyChanges();
		}
	}

	/// <summary>
	/// Cancels the run and clears the field at once, so IsTesting becomes false before the old task
	/// finishes; that task's finally block then leaves any newer token alone.
	/// </summary>
	public void StopTestIfRunning()
	{
		lock(this)
		{
			if(_testCts==null) return;
            
			_testCts.Cancel();
			_testCts=null;
		}

		NotifyChanges();
	}

	/// <summary>
	/// With no filters, the matcher stays null and every file counts as included. Otherwise a file
	/// counts as included only when the include-all pattern still matches it after the exclude
	/// patterns are applied.
	/// </summary>
	private static TestResult TestFiltersIntern(string sourcePath,string[] excludeFilters,CancellationToken ct)
	{
		Matcher? matcher=null;

		var hasExcludeFilter=excludeFilters.Any();
		if(hasExcludeFilter)
		{
			matcher=new Matcher();
			matcher.AddInclude("**\\*");
			matcher.AddExcludePatterns(excludeFilters);
		}

		var result=GetTestResult(sourcePath,
			filePath=>matcher==null || matcher.Match(sourcePath,filePath).HasMatches,
			ct);

		result.CheckForWarnings(hasExcludeFilter);
		return result;
	}

	/// <summary>
	/// With filters off, no test is needed and proceeding is fine. Otherwise it looks up the given
	/// filters, or the current list when null: an untested set recommends a test and does not
	/// recommend proceeding, and a tested set recommends proceeding only if that test had no
	/// warning.
	/// </summary>
	private (bool IsTestRecommended,bool IsProceedingRecommended) GetRecommendation(string[]? excludeFilters=null)
	{
		if(!_useExcludeFilters) return (IsTestRecommended:false,IsProceedingRecommended:true);

		IReadOnlyList<string>? requestedFilters=excludeFilters;
		var testCase=_testedCases.Get(requestedFilters??_excludeFilters);
		var isTested=testCase!=null;

		return (!isTested,testCase?.HasWarnings==false);
	}

	/// <summary>
	/// Folds the per-file entries into one TestResult. A directory failure records a warning
	/// through result.Fail and then throws OperationCanceledException without a cancellation
	/// request; that exception is swallowed here, so the partial counts and the warning come back.
	/// A real cancellation is rethrown to StartTest.
	/// </summary>
	private static TestResult GetTestResult(string sourcePath,Func<string,bool> matchFunc,CancellationToken ct)
	{
		var result=new TestResult();

		try
		{
			_=EnumerateFilesIntern(new DirectoryInfo(sourcePath),matchFunc,result.Fail,ct)
				.Aggregate(result,(currentResult,item)=>currentResult.AddFile(item.IncludeInResult,item.FileSize));
		}
		catch(OperationCanceledException)
		{
			// Separates a user cancellation from the failure signal thrown by
			// EnumerateFilesIntern.
			if(ct.IsCancellationRequested) throw;
		}

		return result;
	}

	/// <summary>
	/// Builds a lazy, depth-first sequence that lists subdirectories first and then this
	/// directory's files. The token is checked on entry to each directory, and a missing directory
	/// contributes nothing.
	/// </summary>
	private static IEnumerable<(bool IncludeInResult,long FileSize)> EnumerateFilesIntern(
		DirectoryInfo directory,Func<string,bool> matchFunc,Action<DirectoryInfo,Exception> onEnumerationFailed,
		CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		if(!directory.Exists) return Array.Empty<(bool IncludeInResult,long FileSize)>();

		try
		{
			return directory.EnumerateDirectories("*",SearchOption.TopDirectoryOnly)
				.SelectMany(dir => EnumerateFilesIntern(dir,matchFunc,onEnumerationFailed,ct))
				.Concat(
					directory.EnumerateFiles("*",SearchOption.TopDirectoryOnly)
						.Select(fi => (IncludeInResult:matchFunc(fi.FullName),fi.Length))
				);
		}
		catch(Exception ex)
		{
			// Records the warning first, then aborts the whole walk through
			// OperationCanceledException, which GetTestResult treats as a failure.
			onEnumerationFailed(directory,ex);
			throw new OperationCanceledException("Enumeration of directory '"+directory.FullName+"' failed.",ex);
		}
	}

	/// <summary>
	/// Rebuilds _excludeFilters and _error from scratch. Empty text with filters enabled gives only
	/// the required error. Each trimmed, non-empty line is then normalized; only the first error is
	/// kept, but a line with an error is still added if its normalized form is not empty.
	/// </summary>
	private void ValidateFilters()
	{
		_error=null;
		_excludeFilters.Clear();
		if(!_useExcludeFilters) return;

		IValidationAttributeRule requiredRule=new IsRequiredAttribute();
		var propertyContext=new ValidationContext(nameof(ExcludeFilterText),new Dictionary<object,object>());
		var requiredResult=requiredRule.Validate(_excludeFilterText,propertyContext);
		if(requiredResult!=null)
		{
			_error=new ValidationError(new ErrorDescription(string.Empty, requiredResult.ErrorMessage!),requiredResult.MemberNames);
			return;
		}

		//pass 0: split the string and add each path to the list of filter
		var paths=_excludeFilterText.Split(new[]{"\r\n","\r","\n"},
				StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries
		);

		foreach(var path in paths)
		{
			//1. Test filters for syntax errors and normalize them to sub directory paths
			var error=ValidateFilter(path,out var normalizedFilter);
			if(error!=null && _error==null) _error=error;

			//2. add it to the list of filters
			if(normalizedFilter.IsEmpty()) continue;
			// Case-insensitive de-duplication, so "Bin" and "bin/" (after separator cleanup) end
			// up as one entry.
			if(_excludeFilters.All(f=>!StringComparer.InvariantCultureIgnoreCase.Equals(f,normalizedFilter)))
			{
				_excludeFilters.Add(normalizedFilter);
			}
		}
	}

	/// <summary>
	/// Checks run in order: the path must be inside the source, must not normalize to nothing, must
	/// not contain the list separator, and must then pass directory-path validation.
	/// </summary>
	private ValidationError? ValidateFilter(string excludeFilter,out string normalizedFilter)
	{
		normalizedFilter=NormalizeFilter(excludeFilter,out var isSubPath);

		if(!isSubPath) return new ValidationError(new ErrorDescription(string.Empty, MarkForNls.Nls["Sub path of the directory to be synchronized is needed"]),[nameof(ExcludeFilterText)]);
		if(normalizedFilter.IsEmpty() && !excludeFilter.Trim().IsEmpty()) return new ValidationError(new ErrorDescription(string.Empty, MarkForNls.Nls["Invalid path"]),[nameof(ExcludeFilterText)]);

		// A path separator inside a filter would split it into two filters once the list is joined
		// for storage.
		if(normalizedFilter.Contains(Path.PathSeparator)) return new ValidationError(new ErrorDescription(string.Empty, MarkForNls.Nls["Invalid character '{0}'"],Path.PathSeparator),[nameof(ExcludeFilterText)]);

		//0. We have to replace all wildcards because otherwise we will not recognize a path containing a wildcard as a valid path
		var pathToValidate=excludeFilter.Replace("*","x").Replace("?","_");

		return PathHelper.ValidateDirectoryPath(pathToValidate,nameof(ExcludeFilterText),false,false);
	}

	/// <summary>
	/// Trims the input and strips one leading separator from non-UNC paths, so "\bin" becomes the
	/// relative "bin". Rooted paths are made relative to the source; for example, with source
	/// "C:\Data", "C:\Data\bin\" becomes "bin". Relative paths are only checked by resolving them,
	/// so "..\x" is marked as outside the source.
	/// </summary>
	private string NormalizeFilter(string excludeFilter,out bool isSubPath)
	{
		Check.State(_sourcePath!=null,"_sourcePath != null");

		isSubPath=true;
		var path=excludeFilter.Trim();

		//remove root path separators at the beginning but ignore UNC paths
		if(!IsUncPath(path))
		{
			var root=Path.GetPathRoot(path);
			if(root==Path.DirectorySeparatorChar.ToString() || root==Path.AltDirectorySeparatorChar.ToString()) path=path.Remove(0,1);
		}

		// A UNC path is still rooted here; when it is not under the source, GetRelativePath
		// returns it unchanged, so it is flagged as not a sub path.
		if(Path.IsPathRooted(path))
		{
			var relativePath=Path.GetRelativePath(_sourcePath,path);

			// Note: If the path is not under basePath, GetRelativePath returns the target path *as is*, even if it is absolute. 
			//https://learn.microsoft.com/de-de/dotnet/api/system.io.path.getrelativepath?view=net-7.0#system-io-path-getrelativepath(system-string-system-string)
			//So we need a simple check to see if the path is inside of the source path.
			if(!relativePath.StartsWith(".") && !Path.IsPathRooted(relativePath)) 
				path=relativePath;
			else isSubPath=false;
		}
		else
		{
			var fullPath=Path.GetFullPath(path,_sourcePath);
			if(!fullPath.IsSubPathOf(_sourcePath)) isSubPath=false;
		}

		return NormalizePath(path);
	}

	/// <summary>
	/// Unifies separators and strips trailing ones; UNC paths are returned unchanged.
	/// </summary>
	public static string NormalizePath(string path)
	{
		return !IsUncPath(path)?path.Replace(Path.AltDirectorySeparatorChar,Path.DirectorySeparatorChar).RemoveTrailingPathSeparators():path;
	}

	private static bool IsUncPath(string path)
	{
		return path.Replace(Path.AltDirectorySeparatorChar,Path.DirectorySeparatorChar).StartsWith($"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}"); //we can't use Path.IsPathRooted because we don't know what platform we are running on
	}

	/// <summary>
	/// Rewrites the text as the normalized, de-duplicated list, one filter per line, and drops the
	/// last test result.
	/// </summary>
	void ConfigureBackupModel.INormalizable.NormalizeData()
	{
		LastTestResult=null;
		_excludeFilterText=string.Join(LineBreak,_excludeFilters);
	}

	/// <summary>
	/// Adds the filter error after the standard validation, so it appears against
	/// ExcludeFilterText.
	/// </summary>
	void IInterceptValidation.Intercept(ValidationInvocation invocation)
	{
		invocation.Proceed();

		if(_error!=null) invocation.Errors.Add(_error);
	}

	/// <summary>
	/// ExcludeFilters holds the sorted, joined filter string, and the filters are compared
	/// case-insensitively, so neither order nor case affects a match.
	/// </summary>
	private sealed record FilterTestCase(string SourcePath,string ExcludeFilters,bool HasWarnings)
	{
		public bool Match(string sourcePath,string excludeFilters)
			=>SourcePath.IsSamePath(sourcePath) && string.Equals(ExcludeFilters,excludeFilters,StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Validation runs again because normalization and sub-path checks depend on the source path.
	/// </summary>
	public void InitializeSourcePath(string sourcePath)
	{
		_sourcePath=sourcePath;
		_testedCases.InitializeSourcePath(sourcePath);
		ValidateFilters();
		UpdateTestRecommendation();
	}

	public ViewAction FocusExcludeFilterText{get;}=new();
	public ViewAction FocusStartTest{get;}=new();

	private CancellationTokenSource? _testCts;
	private ValidationError? _error;

	/// <summary>
	/// The argument holds the stored filters joined by Path.PathSeparator; a non-empty value
	/// enables filtering. The initial set is recorded as tested without a warning once a source
	/// path is known, so an unchanged configuration does not ask for a test.
	/// </summary>
	public FileFiltersModel(string excludeFilters)
	{
		_useExcludeFilters=!excludeFilters.IsEmpty();
		_excludeFilterText=excludeFilters.Replace(Path.PathSeparator,LineBreak);

		_testedCases=new FilterTestCases(excludeFilters);

		StartChangeTracking();
	}

	[IgnoreChanges]
	public bool CanTest=>IsValid && !IsTesting;
	[IgnoreChanges]
	public bool IsTestRecommended{get;private set;}
	[IgnoreChanges]
	public bool IsProceedingRecommended{get;private set;}
	[IgnoreChanges]
	public TestResult? LastTestResult{get;private set;}

	[IgnoreChanges]
	public bool IsTesting
	{
		get
		{
			// Reads under the same lock that StartTest and StopTestIfRunning use to change
			// _testCts.
			lock(this)return _testCts!=null;
		}
	}

	/// <summary>
	/// Remembers if a certain/active set of exclude filters have been tested
	/// </summary>
	private readonly FilterTestCases _testedCases;

	//gui combines all tested cases (for all source directories)
	private sealed class FilterTestCases
	{
		private readonly string[] _initialExcludeFilters;
		private readonly List<FilterTestCase> _cases;
		private string? _sourcePath;

		public FilterTestCases(string initialExcludedFilters)
		{
			_initialExcludeFilters=initialExcludedFilters.Split(Path.PathSeparator);
			_cases=new List<FilterTestCase>();
		}

		/// <summary>
		/// Later calls only switch the path; earlier cases stay in the list, and lookups match the
		/// current path.
		/// </summary>
		public void InitializeSourcePath(string sourcePath)
		{
			if(_sourcePath==null)
			{
				_sourcePath=sourcePath;

				//if the user adds and test additional exclude filters, activates the filter and cancels, initialize the source path again
				//then we will get an error because the filter is not found
				AddOrUpdate(_initialExcludeFilters,false);
			}
			else
			{
				_sourcePath=sourcePath;
			}
		}

		/// <summary>
		/// Records are immutable, so an existing entry is replaced by a copy with the new warning
		/// flag.
		/// </summary>
		public void AddOrUpdate(string[] excludeFilters,bool hasWarning)
		{
			Check.State(_sourcePath!=null,"_sourcePath != null");

			var entry=Get(excludeFilters);
			if(entry!=null)
			{
				_cases.Remove(entry);
				_cases.Add(entry with{HasWarnings=hasWarning});
				return;
			}

			entry=new FilterTestCase(_sourcePath!,GetSortedExcludeFilters(excludeFilters),hasWarning);
			_cases.Add(entry);
		}

		public FilterTestCase? Get(IReadOnlyList<string> excludeFilters)
		{
			Check.State(_sourcePath!=null,"_sourcePath != null");

			var filtersToMatch=GetSortedExcludeFilters(excludeFilters);
			return _cases.FirstOrDefault(c=>c.Match(_sourcePath!,filtersToMatch));
		}

		/// <summary>
		/// Sorting makes "obj;bin" and "bin;obj" the same key.
		/// </summary>
		private static string GetSortedExcludeFilters(IReadOnlyList<string> excludeFilters)
		{
			var excludeList=excludeFilters.ToList();
			excludeList.Sort();
			return GetExcludeFiltersIntern(excludeList);
		}
	}

	public sealed class TestResultGroup
	{
		public TestResultGroup(bool included)
		{
			Included=included;
		}

		public bool Included{get;}
		public int FileCount{get;private set;}
		private long _totalSize;
		private ByteSizeDisplay? _totalSizeDisplay;

		/// <summary>
		/// Caches the display object and rebuilds it only when the total has changed since it was
		/// last created.
		/// </summary>
		public ByteSizeDisplay TotalSize=>
				_totalSizeDisplay?.Value==_totalSize 
				? _totalSizeDisplay 
				: _totalSizeDisplay=new ByteSizeDisplay(_totalSize);
		public bool IsEmpty=>FileCount==0;

		public void AddFile(long fileSize)
		{
			FileCount++;
			_totalSize+=fileSize;
		}
	}

	public sealed class TestResult
	{
		/// <summary>
		/// Index 0 holds the included files and index 1 the excluded ones.
		/// </summary>
		private readonly TestResultGroup[] _groups={new(true),new(false)};
		private NativeLanguageSupport.ITranslateString? _nls;

		private NativeLanguageSupport.ITranslateString Nls=>_nls??=Tr<TestResult>.Nls;

		public TestResultGroup Included=>_groups[0];
		public TestResultGroup Excluded=>_groups[1];

		public string? Warning{get;private set;}

		/// <summary>
		/// Returns this, so the Aggregate call in GetTestResult can chain calls on one instance.
		/// </summary>
		public TestResult AddFile(bool included,long fileSize)
		{
			(included?Included:Excluded).AddFile(fileSize);
			return this;
		}

		[MemberNotNullWhen(true,nameof(Warning))]
		public bool HasWarning=>Warning!=null;

		public string GetSummary()
		{
			// Sizes shown in a unit above bytes also get the exact byte count.
			string GetCombinedSize(ByteSizeDisplay dataSize)
				=>dataSize.Unit==ByteSizeDisplay.Units.Bytes
					? dataSize.Display
					: Nls["{0} ({1:N0} Bytes)",dataSize.Display,dataSize.Value];

			return Nls["included {0} files and {1}, excluded {2} files and {3}.",
				Included.FileCount,GetCombinedSize(Included.TotalSize),
				Excluded.FileCount,GetCombinedSize(Excluded.TotalSize)];
		}

		public void CheckForWarnings(bool usingExcludedFilters)
		{
			// A warning already set by Fail takes precedence over the count-based warnings.
			if(Warning!=null) return;

			if(Included.IsEmpty && Excluded.IsEmpty)
			{
				Warning=Nls["no files have been found."];
			}
			else if(Included.IsEmpty)
			{
				Warning=Nls["no files have been included, please check your filter conditions."];
			}
			else if(usingExcludedFilters && Excluded.IsEmpty)
			{
				// The "nothing excluded" warning applies only when filters are actually in use.
				Warning=Nls["no files have been excluded, please check your filter conditions."];
			}
		}

		public void Fail(DirectoryInfo directory,Exception ex)
		{
			// Replaces any earlier warning, though the walk stops at the first failure anyway.
			Warning=ex is UnauthorizedAccessException?
				Nls["Access denied for directory '{0}'",directory.FullName]
				:Nls["Access to directory '{0}' failed",directory.FullName]; 
		}
	}
}
