// The window functions that the components of Lordatec.Framework.Presentation.Razor call through
// IJSRuntime, with the [JSInvokable] call-backs each of them expects. The dd-* elements are the
// design system's; these functions use only their public members (checked, selectedItem,
// inputValue, dataProvider, bounds, scrollToIndex(), updatePosition()).
(function () {
  'use strict';

  const keyObservers = new Map();
  const fullScreenObservers = new Map();
  const visibilityObservers = new Map();
  const sizeObservers = new WeakMap();
  const intersectionObservers = new WeakMap();

  const toRectangle = r => ({ x: r.x, y: r.y, width: r.width, height: r.height });
  const keyArgs = e => ({
    key: e.key, code: e.code, location: e.location, repeat: e.repeat, ctrlKey: e.ctrlKey,
    shiftKey: e.shiftKey, altKey: e.altKey, metaKey: e.metaKey, type: e.type, isComposing: e.isComposing
  });

  // Read by the date and number fields when they format and parse.
  window.lordatecSetDateFieldConfiguration = config => { window.lordatecDateFieldConfiguration = config; };
  window.lordatecSetNumberFieldDecimalSeparator = separator => { window.lordatecNumberFieldDecimalSeparator = separator; };

  window.lordatecFocusElement = element => element?.focus();

  window.lordatecFocusAndSelectText = (element, start, end) => {
    element.focus();
    element.setSelectionRange?.(start, end);
  };

  window.lordatecGetTextSelection = element => [element.selectionStart ?? 0, element.selectionEnd ?? 0];

  // Focuses the first enabled element below the root that asks for it.
  window.lordatecApplyAutoFocus = root => {
    const target = root.querySelector('[autofocus]:not([disabled]), dd-auto-focus :is(input, textarea, [tabindex], dd-text-field, dd-password-field, dd-integer-field, dd-button)');
    target?.focus();
  };

  window.lordatecGetElementBounds = element => toRectangle(element.getBoundingClientRect());

  window.lordatecTriggerClick = element => element.click();

  window.lordatecSetAttribute = (element, name, value) => {
    if (value === false || value === null || value === undefined) element.removeAttribute(name);
    else element.setAttribute(name, value === true ? '' : value);
  };

  // A disabled form takes no input and no focus anywhere below it.
  window.lordatecDisableForm = (container, disable) => {
    if (container) container.inert = !!disable;
  };

  window.lordatecObserveElementSize = (element, dotNetRef) => {
    window.lordatecUnobserveElementSize(element);
    const observer = new ResizeObserver(() =>
      dotNetRef.invokeMethodAsync('SizeChanged', toRectangle(element.getBoundingClientRect())));
    observer.observe(element);
    sizeObservers.set(element, observer);
  };

  window.lordatecUnobserveElementSize = element => {
    sizeObservers.get(element)?.disconnect();
    sizeObservers.delete(element);
  };

  window.lordatecObserveElementIntersection = (element, dotNetRef, root) => {
    window.lordatecUnobserveElementIntersection(element);
    const observer = new IntersectionObserver(entries => {
      const entry = entries[entries.length - 1];
      dotNetRef.invokeMethodAsync('IntersectionChanged', entry.isIntersecting);
    }, { root: root ?? null });
    observer.observe(element);
    intersectionObservers.set(element, observer);
  };

  window.lordatecUnobserveElementIntersection = element => {
    intersectionObservers.get(element)?.disconnect();
    intersectionObservers.delete(element);
  };

  const isFullScreen = () => !!document.fullscreenElement
    || (window.innerHeight === screen.height && window.innerWidth === screen.width);

  window.lordatecGetFullScreenState = isFullScreen;

  window.lordatecAddFullScreenObserver = (id, dotNetRef) => {
    let last = isFullScreen();
    const listener = () => {
      const state = isFullScreen();
      if (state === last) return;
      last = state;
      dotNetRef.invokeMethodAsync('OnFullScreenStateChanged', state);
    };
    document.addEventListener('fullscreenchange', listener);
    window.addEventListener('resize', listener);
    fullScreenObservers.set(id, listener);
  };

  window.lordatecRemoveFullScreenObserver = id => {
    const listener = fullScreenObservers.get(id);
    document.removeEventListener('fullscreenchange', listener);
    window.removeEventListener('resize', listener);
    fullScreenObservers.delete(id);
  };

  window.lordatecAddGlobalKeyObserver = (id, dotNetRef) => {
    const down = e => dotNetRef.invokeMethodAsync('OnKeyDown', keyArgs(e));
    const up = e => dotNetRef.invokeMethodAsync('OnKeyUp', keyArgs(e));
    document.addEventListener('keydown', down);
    document.addEventListener('keyup', up);
    keyObservers.set(id, [down, up]);
  };

  window.lordatecRemoveGlobalKeyObserver = id => {
    const [down, up] = keyObservers.get(id) ?? [];
    document.removeEventListener('keydown', down);
    document.removeEventListener('keyup', up);
    keyObservers.delete(id);
  };

  window.lordatecAddVisibilityStateObserver = (id, dotNetRef) => {
    const listener = () => dotNetRef.invokeMethodAsync('OnVisibilityStateChanged', document.visibilityState === 'visible');
    document.addEventListener('visibilitychange', listener);
    visibilityObservers.set(id, listener);
  };

  window.lordatecRemoveVisibilityStateObserver = id => {
    document.removeEventListener('visibilitychange', visibilityObservers.get(id));
    visibilityObservers.delete(id);
  };

  // Without a reference the element keeps no call-back into .NET.
  const setChangeObserver = (element, handler) => {
    if (element.__lordatecChange) element.removeEventListener('change', element.__lordatecChange);
    element.__lordatecChange = handler;
    if (handler) element.addEventListener('change', handler);
  };

  window.lordatecSetRadioButtonObserver = (element, dotNetRef) =>
    setChangeObserver(element, dotNetRef && (() => dotNetRef.invokeMethodAsync('HandleChange', element.checked ? 'on' : 'off')));

  window.lordatecSetComboBoxObserver = (element, dotNetRef) =>
    setChangeObserver(element, dotNetRef && (() => {
      const item = element.selectedItem;
      const id = item ? String(item[element.getAttribute('item-id-path') || 'id']) : '';
      return dotNetRef.invokeMethodAsync('HandleChange', id, element.inputValue ?? null);
    }));

  window.lordatecClearComboBox = element => {
    element.selectedItem = null;
    element.inputValue = '';
  };

  // The table asks the provider for its rows page by page: FetchItems({ page, pageSize, parentId,
  // sortOrders: [{ path, direction }] }) answers the rows with their ids and cell values.
  window.lordatecSetDataProvider = (element, dotNetRef) => {
    if (element) element.dataProvider = dotNetRef ? parameters => dotNetRef.invokeMethodAsync('FetchItems', parameters) : null;
  };

  window.lordatecScrollToDataItem = (element, rowIndex, ancestorIndexes) => element.scrollToIndex(rowIndex, ancestorIndexes);

  window.lordatecSetDialogBounds = (element, bounds) => { element.bounds = bounds; };

  window.lordatecNotifyFlyoutTargetMoved = element => element.updatePosition?.();

  // Answers null when the user cancels, else the chosen files as { file, name, path, size, type,
  // lastModified }. The filter is a list of extensions or types, e.g. ".pem,.txt" or "*.pem;*.txt".
  window.lordatecShowOpenFilePicker = options => new Promise(resolve => {
    const input = document.createElement('input');
    input.type = 'file';
    input.multiple = !!(options?.multiple || options?.folderOnly);
    input.webkitdirectory = !!options?.folderOnly;
    if (options?.filter) {
      input.accept = options.filter.split(/[;,|]/).map(f => f.trim().replace(/^\*(?=\.)/, ''))
        .filter(f => f.startsWith('.') || f.includes('/')).join(',');
    }
    input.style.display = 'none';
    const done = files => { input.remove(); resolve(files); };
    input.addEventListener('change', () => done(input.files.length === 0 ? null : Array.from(input.files, file => ({
      file, name: file.name, path: file.webkitRelativePath || file.name, size: file.size, type: file.type, lastModified: file.lastModified
    }))));
    input.addEventListener('cancel', () => done(null));
    document.body.appendChild(input);
    input.click();
  });

  window.lordatecReadFileAsObjectUrl = file => URL.createObjectURL(file);
})();
