/*
 * Registers the agent's user-interface services with dependency injection: views paired with their
 * screens, object mapping, validation, the screen and request infrastructure, and each concrete
 * screen type. Screens are found by reflection over this assembly. Views are found in this
 * assembly and in the assembly that declares View. Each view is paired with the screen type given
 * as its base class's single generic argument, and the pairs go to a singleton ViewLocator.
 * Screens, the folder browser and the dialog queue are scoped, so each DI scope gets its own
 * instances.
 */
using System.Reflection;
using Lordatec.CloudDrive.Agent.Common;
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Lordatec.Framework.DataSchema;
using Lordatec.Framework.Common.ObjectMapping;
using Lordatec.Framework.Common.ObjectMapping.Internal.DataMapping;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using Lordatec.Framework.Presentation.Razor.PresentationBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Common.Validation.Internal;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public static class ServiceCollectionExtensions
{
  public static IServiceCollection AddAgentUserInterface(this IServiceCollection services)
  {
    RegisterAllViews(services);
    RegisterObjectMappings(services);
    RegisterValidation(services);

    services.AddSingleton<ScreenLocator>()
            .AddSingleton<ScreenRepository>()
            .AddSingleton<ISendRequest, RequestSender>();

    // The interface registrations resolve the concrete registration, so within one scope
    // IShowFolderBrowser and ShowFolderBrowser are the same object, and so are IShowDialogs and
    // DialogQueue.
    services.AddScoped<ShowFolderBrowser>()
            .AddScoped<IShowFolderBrowser, ShowFolderBrowser>(s => s.GetRequiredService<ShowFolderBrowser>())
            .AddScoped<ScreenNotificationQueue>()
            .AddScoped<DialogQueue>()
            .AddScoped<IShowDialogs>(provider => provider.GetRequiredService<DialogQueue>());

    // All Screens need to be registered in the DI container
    IEnumerable<Type> allScreenTypes = GetAllTypesImplementing<IScreen>(typeof(ServiceCollectionExtensions).Assembly);
    foreach (var screenType in allScreenTypes)
    { services.AddScoped(screenType); }

    return services;
  }

  private static void RegisterAllViews(this IServiceCollection services)
  {
    var availableViewTypes = new List<(Type ViewType, Type ScreenType)>();
    availableViewTypes.AddRange(GetAllViews(typeof(ServiceCollectionExtensions).Assembly));
    availableViewTypes.AddRange(GetAllViews(typeof(View).Assembly));

    // The view/screen pairs are collected while services are registered; the factory only captures
    // the finished list.
    services.AddSingleton<ViewLocator>(serviceProvider => new(serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ViewLocator>>(), availableViewTypes));
  }

  private static IEnumerable<(Type ViewType, Type ScreenType)> GetAllViews(Assembly inAssembly)
  {
    foreach (Type viewType in GetAllTypesImplementing<View>(inAssembly))
    {
      // Only the direct base type is inspected: a view whose base has exactly one type argument is
      // paired with that argument. A view whose base is non-generic yields an empty array and is
      // skipped, even if a generic type sits further up the chain.
      Type[]? genericArguments = viewType.BaseType?.GetGenericArguments();
      if (genericArguments?.Length == 1)
      { yield return (viewType, genericArguments[0]); }
    }
  }

  private static IEnumerable<Type> GetAllTypesImplementing<T>(Assembly inAssembly)
  {
    var serviceType = typeof(T);

    // Keeps concrete classes only, including T itself when T is concrete. Assembly.GetTypes throws
    // ReflectionTypeLoadException if any type in the assembly fails to load.
    return inAssembly.GetTypes()
                     .Where(type => serviceType.IsAssignableFrom(type) &&
                                    !type.IsAbstract && !type.IsInterface);
  }

  private static void RegisterObjectMappings(this IServiceCollection services)
  {
    // Several ISelectMappingOperation registrations coexist; resolved as IEnumerable they come
    // back in registration order.
    services.AddSingleton<ISelectMappingOperation, AnonymousSelector>();
    services.AddSingleton<ISelectMappingOperation, DictionarySelector>();
    services.AddSingleton<ISelectMappingOperation, BuiltInMappingsSelector>();
    services.AddSingleton<ISelectMappingOperation, DeepCopySelector>();
    services.AddSingleton<ISelectMappingOperation, CollectionSelector>();
    services.AddSingleton<MapperRepository>();
    services.AddSingleton<IMapObjects, ObjectMapper>();

    // Order is important: Data selector should have lower priority then Value or Dictionary. Therefore Register after all others
    services.AddSingleton<ISelectMappingOperation, DataMapper>(_ => new(s => s switch
                                                                            {
                                                                              "DataType/SeperatedString" or "DataType/Text" => new DataType<string>(),
                                                                              "DataType/DateTime" => new DataType<DateTime>(),
                                                                              "DataType/Number" => new DataType<double>(typeof(float), typeof(int), typeof(short), typeof(sbyte), typeof(uint), typeof(ushort), typeof(byte)),
                                                                              "DataType/Integer" => new DataType<long>(typeof(int), typeof(short), typeof(sbyte), typeof(uint), typeof(ushort), typeof(byte)),
                                                                              "DataType/Boolean" => new DataType<bool>(),
                                                                              _ => throw new NotSupportedException($"DataType {s} cannot be resolved!")
                                                                            },
                                                                       (data, isDicom, proxyType) => isDicom
                                                                                                       ? throw new NotSupportedException("DICOM types are not supported")
                                                                                                       : DataInterceptor.CreateInterfaceProxyForData(data, proxyType)));
  }

  private static void RegisterValidation(this IServiceCollection services)
  {
    // Validator and ValidationConfiguration are each a single singleton exposed through several
    // interfaces, so every one of those interfaces resolves the same instance. The two
    // IValidateRules registrations are resolved together when IEnumerable<IValidateRules> is
    // requested.
    services.AddSingleton<Validator>()
            .AddSingleton<IValidate>(provider => provider.GetRequiredService<Validator>())
            .AddSingleton<IValidateObject>(provider => provider.GetRequiredService<Validator>())
            .AddSingleton<IValidateProperty>(provider => provider.GetRequiredService<Validator>())
            .AddSingleton<IValidateData>(provider => provider.GetRequiredService<Validator>());
    services.AddSingleton<ValidationConfiguration>()
            .AddSingleton<IValidationConfiguration>(provider => provider.GetRequiredService<ValidationConfiguration>());
    services.AddSingleton<IValidateRules, MatchesSchemaValidator>();
    services.AddSingleton<IValidateRules, ValidationAttributeValidator>();
  }
}
