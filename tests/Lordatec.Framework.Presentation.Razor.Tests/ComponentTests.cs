/*
 * Renders the Razor components with bUnit and drives them through their dd-* elements. The tests
 * cover button clicks, text input, dialogs from the dialog queue shown by DialogHost, paging and
 * selection in a DataTable, and a View that re-renders after its parent renders again. Events are
 * raised directly on the rendered markup, and the DataTable's rows are fetched by calling its
 * FetchItems method from the test.
 */
using System.ComponentModel;
using Bunit;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor.PresentationBinding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Lordatec.Framework.Presentation.Razor.Tests;

public class ComponentTests : BunitContext
{
  public ComponentTests()
  {
    // The dd-* elements' scripts are not here; their calls are answered with defaults.
    JSInterop.Mode = JSRuntimeMode.Loose;
  }

  [Fact]
  public void A_button_click_reaches_its_handler()
  {
    var clicks = 0;
    var button = Render<Button>(p => p
      .Add(b => b.Click, () => clicks++)
      .AddChildContent("OK"));

    // Click raises the click event on the dd-button element, which must reach the Click callback
    // exactly once.
    button.Find("dd-button").Click();

    Assert.Equal(1, clicks);
  }

  [Fact]
  public void A_text_field_input_updates_its_bound_value()
  {
    var value = "old";
    var field = Render<TextField>(p => p
      .Add(f => f.Value, value)
      .Add(f => f.ValueChanged, v => value = v));

    // Input raises the input event with the new text, and ValueChanged writes it back into the
    // local variable.
    field.Find("dd-text-field").Input("new");

    Assert.Equal("new", value);
  }

  [Fact]
  public async Task A_dialog_of_the_dialog_queue_shows_and_closes_with_its_result()
  {
    var queue = new DialogQueue();
    // Views are found as the service registers them: each View<TModel> of the assembly.
    var views = typeof(View).Assembly.GetTypes()
      .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.BaseType?.GetGenericArguments().Length == 1)
      .Select(t => (t, t.BaseType!.GetGenericArguments()[0]));
    Services.AddSingleton(new ViewLocator(NullLogger<ViewLocator>.Instance, views));
    var host = Render<DialogHost>(p => p.Add(h => h.Model, queue));
    // An empty queue renders no dialog.
    Assert.Empty(host.FindAll("dd-dialog"));

    // Confirm's task stays pending until a button is clicked, so it is started here and awaited
    // only afterwards.
    var confirmed = host.InvokeAsync(() => ((IShowDialogs)queue).Confirm(false, "Delete", "Delete all data?", "Delete", "Keep", "Deleting ..."));

    // WaitForAssertion retries until the dialog has rendered, because the queue shows it
    // asynchronously.
    host.WaitForAssertion(() => Assert.Contains("Delete all data?", host.Find("dd-dialog").TextContent));
    host.FindAll("dd-button").Single(b => b.TextContent.Trim() == "Delete").Click();
    // Clicking the confirming button completes the task with true.
    Assert.True(await confirmed);
    host.WaitForAssertion(() => Assert.Empty(host.FindAll("dd-dialog")));

    // Error, warning and hint dialogs close with their single button.
    var hint = host.InvokeAsync(() => ((IShowDialogs)queue).Error("Failure", "The upload failed.", "Close"));

    host.WaitForAssertion(() => Assert.Contains("The upload failed.", host.Find("dd-dialog").TextContent));
    // The error dialog has only one button, so Find can take the first match.
    host.Find("dd-button").Click();
    await hint;
    host.WaitForAssertion(() => Assert.Empty(host.FindAll("dd-dialog")));
  }

  public sealed record Row(int Number, string Name);

  /// <summary>
  /// Five rows numbered 1 to 5.
  /// </summary>
  private static readonly Row[] Rows = Enumerable.Range(1, 5).Select(i => new Row(i, "Row " + i)).ToArray();

  /// <summary>
  /// Renders a table of the five rows with one Name column that sorts by Number; the optional
  /// callback receives the selected row.
  /// </summary>
  private IRenderedComponent<DataTable<Row>> RenderTable(Action<Row>? selected = null)
  {
    return Render<DataTable<Row>>(p => p
      .Add(t => t.Items, Rows)
      .Add(t => t.SelectedItemChanged, row => selected?.Invoke(row))
      .Add(t => t.Columns, (RenderFragment)(b =>
      {
        // The sequence numbers 0 to 3 identify the column's frames in the render tree.
        b.OpenComponent<DataColumn<Row>>(0);
        b.AddComponentParameter(1, "Title", "Name");
        b.AddComponentParameter(2, "ValueFunc", (Func<Row, string>)(r => r.Name));
        b.AddComponentParameter(3, "SortFunc", (Comparison<Row>)((x, y) => x.Number.CompareTo(y.Number)));
        b.CloseComponent();
      })));
  }

  [Fact]
  public async Task A_data_table_hands_out_a_page_of_its_items_in_the_requested_order()
  {
    var table = RenderTable();

    // Sorted by number descending, the rows run 5, 4, 3, 2, 1. Page 1 with size 2 gives Row 3 and
    // Row 2, so pages are counted from zero. The path "0.value" refers to the first column's
    // value.
    var page = await table.InvokeAsync(() => table.Instance.FetchItems(new DataTable<Row>.JsDataProviderParameters
    {
      Page = 1,
      PageSize = 2,
      SortOrders = [new DataTable<Row>.JsSortOrder { Path = "0.value", Direction = "desc" }]
    }));

    // Each item is a dictionary keyed by column index, and entry "0" holds that cell with its
    // "value".
    Assert.Equal(["Row 3", "Row 2"], page.Select(item => ((Dictionary<string, object>)item["0"])["value"]));
    // Each row on the page gets its own id.
    Assert.Equal(2, page.Select(item => item["id"]).Distinct().Count());
    // The size attribute counts all five items, not only the ones on the page.
    Assert.Equal(5, int.Parse(table.Find("dd-data-table").GetAttribute("size")!));
  }

  [Fact]
  public async Task A_data_table_reports_the_row_the_user_selects()
  {
    Row? selected = null;
    var table = RenderTable(row => selected = row);
    // The whole table is fetched first, which assigns the ids that the selection refers to.
    var page = await table.InvokeAsync(() => table.Instance.FetchItems(new DataTable<Row>.JsDataProviderParameters { PageSize = 5 }));

    // A change event carrying the fourth item's id selects Rows[3], the row numbered 4.
    table.Find("dd-data-table").Change(page[3]["id"].ToString());

    Assert.Equal(Rows[3], selected);
  }

  public sealed class Counter : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler? PropertyChanged;
  }

  public sealed class CounterView : View<Counter>
  {
    /// <summary>
    /// The count lives in the component, so it survives re-renders as long as the same instance is
    /// kept.
    /// </summary>
    private int _clicks;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<Button>(0);
      // The EventCallback is created with this view as receiver, so a click re-renders the view.
      builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create(this, () => _clicks++));
      builder.CloseComponent();
      builder.OpenElement(2, "output");
      builder.AddContent(3, "clicks " + _clicks);
      builder.CloseElement();
    }
  }

  [Fact]
  public void A_view_rerenders_after_an_event_that_follows_a_parent_rerender()
  {
    var model = new Counter();
    var view = Render<CounterView>(p => p.Add(v => v.Model, model));
    // The parent renders again with the same model.
    view.Render(p => p.Add(v => v.Model, model));

    // After the parent's re-render, the click must still re-render the view, so the output shows
    // the new count.
    view.Find("dd-button").Click();

    Assert.Equal("clicks 1", view.Find("output").TextContent);
  }
}
