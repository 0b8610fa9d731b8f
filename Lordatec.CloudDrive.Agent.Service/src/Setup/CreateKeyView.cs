/*
 * Builds two key-setup steps as hand-written Blazor render trees. CreateKeyView asks for a
 * password and its confirmation. Once the model reports keys created, it offers the password and
 * key file for download instead. SelectKeyView imports an existing .pem key file together with its
 * password. Both views read and write their model and pass every action to it, so they only lay
 * out cards, forms, toolbars and bindings. File transfer crosses the browser boundary in two
 * directions: downloads go out through a JS interop callback given to the model, and uploads come
 * in as a size-limited stream.
 */
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework;
using Lordatec.Framework.PasswordEval;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

// ReSharper disable once RedundantExtendsListEntry
public class CreateKeyView : View<CreateKeyModel>
{
   /// <summary>
   /// The BlazorDownloadFile function that DownloadFile calls through JS interop, emitted as markup
   /// by this view. The browser doesn't run a script that Blazor inserts; the function comes from
   /// wwwroot/cloud-drive.js.
   /// </summary>
   private const string DownloadScript =
      "<script>\r\n   // Use it for .NET 6+\r\n   function BlazorDownloadFile(filename, contentType, content)\r\n   {\r\n      // Create the URL\r\n      const file = new File([content], filename, { type: contentType });\r\n      const exportUrl = URL.createObjectURL(file);\r\n      try\r\n      {\r\n         // Create the <a> element and click on it\r\n         const a = document.createElement(\"a\");\r\n         a.href = exportUrl;\r\n         a.download = filename;\r\n         a.target = \"_self\";\r\n         a.click();\r\n         a.remove();\r\n      } finally\r\n      {\r\n         // We don't need to keep the object URL, let's release the memory\r\n         // On older versions of Safari, it seems you need to comment this line...\r\n         URL.revokeObjectURL(exportUrl);\r\n      }\r\n   }\r\n</script>";

   /// <summary>
   /// Filled in by Blazor's injection before rendering; only DownloadFile uses it, and only after
   /// the user clicks a download button.
   /// </summary>
   [Inject]
   private IJSRuntime JsRuntime { get; set; } = default!;

   /// <summary>
   /// Sequence numbers are fixed per source position and run 0 to 63 across this method and its
   /// helpers, which lets Blazor's diffing match nodes between renders; reusing or reordering them
   /// would confuse the diff.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<CardPage>(0);
      builder.AddComponentParameter(1, "class", "dd-large");
      builder.AddAttribute(2, "Header", (RenderFragment)(header => header.AddContent(3, Model.Title)));
      builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
      // The footer starts at 51 because BuildContent and BuildFormContent together use 5 through
      // 50.
      builder.AddAttribute(51, "Footer", (RenderFragment)BuildFooter);
      builder.CloseComponent();
      builder.AddMarkupContent(62, "\r\n\r\n");
      // The script goes after the card page so it is part of the same render tree.
      builder.AddMarkupContent(63, DownloadScript);
   }

   private void BuildContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<InputForm>(5);
      // The whole CreateKeyModel is the form model, so the input components below bind to its
      // properties.
      builder.AddComponentParameter(6, "Model", Model);
      builder.AddAttribute(7, "ChildContent", (RenderFragment)(form =>
      {
         form.OpenComponent<FormLayout>(8);
         form.AddAttribute(9, "ChildContent", (RenderFragment)BuildFormContent);
         form.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Renders either the download stage or the password stage, chosen on each render from
   /// Model.KeysCreated.
   /// </summary>
   private void BuildFormContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Attention>(10);
      builder.AddComponentParameter(11, "class", "dd-large");
      builder.AddComponentParameter(12, "style", "align-items: start");
      builder.AddAttribute(13, "ChildContent", (RenderFragment)(attention =>
      {
         attention.OpenElement(14, "span");
         attention.AddContent(15, Nls["To protect your data in VistaSoft Cloud Drive from unauthorised access, it is encrypted with a security key. An encryption file is created based on the password you enter. Both the password and the encryption file are required to continue using the data and to decrypt it if necessary. If the encryption file or the password is lost, the data can no longer be decrypted, which can lead to the loss of your data, e.g. when recovering from a hardware crash. We therefore strongly recommend that you store the password and the encryption file separately in a safe place"]);
         attention.AddMarkupContent(16, "<br>");
         attention.CloseElement();
         attention.AddMarkupContent(17, "\r\n               <p></p>");
      }));
      builder.CloseComponent();

      // After keys exist, the password inputs are replaced by the two download buttons. For
      // example, when Execute succeeds and sets KeysCreated to true, the next render shows only
      // the downloads.
      if (Model.KeysCreated)
      {
         builder.OpenElement(18, "p");
         builder.AddContent(19, Nls["Please download the password."]);
         builder.CloseElement();

         builder.OpenComponent<Button>(20);
         // The model gets DownloadFile as a delegate and supplies the file name and content
         // itself; with this view as receiver, the view can re-render once the handler completes.
         builder.AddComponentParameter(21, "Click", EventCallback.Factory.Create(this, () => Model.DownloadPassword(DownloadFile)));
         builder.AddAttribute(22, "ChildContent", (RenderFragment)(button => button.AddContent(23, Nls["Download password"])));
         builder.CloseComponent();
         builder.AddMarkupContent(24, "<p></p>\r\n               ");

         builder.OpenComponent<FormItem>(25);
         builder.AddAttribute(26, "ChildContent", (RenderFragment)(item =>
         {
            item.OpenElement(27, "span");
            item.AddContent(28, Nls["Please download the key file."]);
            item.CloseElement();
         }));
         builder.CloseComponent();

         builder.OpenComponent<Button>(29);
         builder.AddComponentParameter(30, "Click", EventCallback.Factory.Create(this, () => Model.DownloadKey(DownloadFile)));
         builder.AddAttribute(31, "ChildContent", (RenderFragment)(button => button.AddContent(32, Nls["Download key file"])));
         builder.CloseComponent();
         builder.AddMarkupContent(33, "<p></p>\r\n               ");

         builder.OpenComponent<FormItem>(34);
         builder.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
         {
            item.OpenElement(36, "span");
            item.AddContent(37, Nls["Note that the key must be downloaded in order to leave this page."]);
            item.CloseElement();
         }));
         builder.CloseComponent();
         // The early return keeps the password fields out of the tree while the download stage is
         // shown.
         return;
      }

      builder.OpenElement(38, "p");
      builder.AddContent(39, Nls["Please enter a password for the encryption of your data."]);
      builder.CloseElement();
      builder.AddMarkupContent(40, "\r\n               ");

      builder.OpenComponent<PasswordEvalField>(41);
      builder.AddComponentParameter(42, "Label", Nls["Password:"]);
      // Value, ValueChanged and ValueExpression together form the bind pattern that @bind-Value
      // would generate: Value pushes the model value in, ValueChanged writes edits back, and the
      // expression names Model.Password for form validation.
      builder.AddComponentParameter(43, "Value", Model.Password);
      builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Password = value));
      builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => Model.Password));
      builder.CloseComponent();

      // The confirmation uses a plain PasswordField, so only the first entry gets the
      // PasswordEvalField.
      builder.OpenComponent<PasswordField>(46);
      builder.AddComponentParameter(47, "Label", Nls["Confirm password:"]);
      builder.AddComponentParameter(48, "Value", Model.ConfirmPassword);
      builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.ConfirmPassword = value));
      builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => Model.ConfirmPassword));
      builder.CloseComponent();
   }

   /// <summary>
   /// Fill takes the space before the button, so the primary action sits at the toolbar's end.
   /// </summary>
   private void BuildFooter(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Toolbar>(52);
      builder.AddAttribute(53, "ChildContent", (RenderFragment)(toolbar =>
      {
         toolbar.OpenComponent<Fill>(54);
         toolbar.CloseComponent();
         toolbar.AddMarkupContent(55, "\r\n         ");
         toolbar.OpenComponent<Button>(56);
         // The model controls the button's enabled state and caption, so the same button can serve
         // different steps without this view knowing which step it is in.
         toolbar.AddComponentParameter(57, "Click", EventCallback.Factory.Create(this, Model.Execute));
         toolbar.AddComponentParameter(58, "IsEnabled", Model.CanExecute);
         toolbar.AddComponentParameter(59, "IsPrimary", true);
         toolbar.AddAttribute(60, "ChildContent", (RenderFragment)(button => button.AddContent(61, Model.ExecuteDescription)));
         toolbar.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Completes once the browser function has been invoked. The content string is sent as JSON, and
   /// the browser builds a file from it labelled application/octet-stream.
   /// </summary>
   private async Task DownloadFile(string fileName, string content)
   {
      await JsRuntime.InvokeVoidAsync("BlazorDownloadFile", fileName, "application/octet-stream", content);
   }
}

/////////////////////////////////////////////////////////////////////////////////////////////////

// ReSharper disable once RedundantExtendsListEntry
public class SelectKeyView : View<SelectKeyModel>
{
   /// <summary>
   /// The header text is fixed here, unlike CreateKeyView, which takes its header from the model.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<CardPage>(0);
      builder.AddComponentParameter(1, "class", "dd-large");
      builder.AddAttribute(2, "Header", (RenderFragment)(header => header.AddContent(3, Nls["Select key"])));
      builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
      // Footer numbering resumes at 39 because BuildContent and BuildFormContent use 5 through 38.
      builder.AddAttribute(39, "Footer", (RenderFragment)BuildFooter);
      builder.CloseComponent();
   }

   private void BuildContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<ColumnLayout>(5);
      builder.AddComponentParameter(6, "FullHeight", true);
      builder.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
      {
         column.OpenElement(8, "p");
         column.AddContent(9, Nls["A key has already been assigned to the Dürr Dental Id used. To use cloud drive, the corresponding key must be imported and the used password must be entered."]);
         column.CloseElement();
         column.AddMarkupContent(10, "\r\n         \r\n         ");

         column.OpenComponent<FormLayout>(11);
         column.AddAttribute(12, "ChildContent", (RenderFragment)BuildFormContent);
         column.CloseComponent();

         // The Attention box appears only while the model holds an error message; setting
         // ErrorMessage back to null removes it on the next render.
         if (Model.ErrorMessage != null)
         {
            column.OpenComponent<Fill>(34);
            column.CloseComponent();
            column.AddMarkupContent(35, "\r\n            ");
            column.OpenComponent<Attention>(36);
            column.AddAttribute(37, "ChildContent", (RenderFragment)(attention => attention.AddContent(38, Model.ErrorMessage)));
            column.CloseComponent();
         }
      }));
      builder.CloseComponent();
   }

   private void BuildFormContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<ReadOnlyField>(13);
      builder.AddComponentParameter(14, "Label", Nls["Key:"]);
      builder.AddAttribute(15, "ChildContent", (RenderFragment)(field =>
      {
         // With no key chosen yet (null or empty name), a prompt takes the place of the file name.
         if (Model.KeyName.IsNullOrEmpty())
         {
            field.AddContent(16, Nls["Please select a .pem file"]);
            return;
         }
         field.AddContent(17, Model.KeyName);
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(18, "\r\n\r\n            ");

      builder.OpenComponent<FormItem>(19);
      builder.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
      {
         item.OpenComponent<FilePicker>(21);
         // The picker filters for .pem and allows one file, so OpenFile reads only the first
         // selection.
         item.AddComponentParameter(22, "Accept", ".pem");
         item.AddComponentParameter(23, "Multiple", false);
         item.AddComponentParameter(24, "OnFilesOpen", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OpenFile));
         item.AddComponentParameter(25, "class", "dd-button dd-ellipsis");
         item.AddAttribute(26, "ChildContent", (RenderFragment)(picker => picker.AddContent(27, Nls["Select key file"])));
         item.CloseComponent();
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(28, "\r\n            <p></p>\r\n            ");

      builder.OpenComponent<PasswordField>(29);
      builder.AddComponentParameter(30, "Label", Nls["Password:"]);
      builder.AddComponentParameter(31, "Value", Model.Password);
      builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Password = value));
      builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => Model.Password));
      builder.CloseComponent();
   }

   private void BuildFooter(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Toolbar>(40);
      builder.AddAttribute(41, "ChildContent", (RenderFragment)(toolbar =>
      {
         toolbar.OpenComponent<Fill>(42);
         toolbar.CloseComponent();
         toolbar.AddMarkupContent(43, "\r\n         ");
         toolbar.OpenComponent<Button>(44);
         // Finish stays disabled until the model's CanFinish allows it.
         toolbar.AddComponentParameter(45, "Click", EventCallback.Factory.Create(this, Model.Finish));
         toolbar.AddComponentParameter(46, "IsEnabled", Model.CanFinish);
         toolbar.AddComponentParameter(47, "IsPrimary", true);
         toolbar.AddAttribute(48, "ChildContent", (RenderFragment)(button => button.AddContent(49, Nls["Finish"])));
         toolbar.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Reads the picked file and hands its name and contents to the model. OpenReadStream accepts at
   /// most 512000 bytes, so reading a larger file fails. The await using keeps the stream open
   /// until Model.OpenFile finishes and then disposes it.
   /// </summary>
   public async Task OpenFile(InputFileChangeEventArgs obj)
   {
      await using var stream = obj.File.OpenReadStream(512000);
      await Model.OpenFile(obj.File.Name, stream);
   }
}
