// Stand-in for the design system's dd-* web components, which can't be had: only the elements and
// members the agent's screens use, with the values and change/input events 007's components read,
// plainly styled. Icons are blank placeholders.
(() => {
  'use strict';
  const has = (el, name) => el.hasAttribute(name);
  const define = (name, cls) => customElements.get(name) || customElements.define(name, cls);
  const fire = (el, type, value) => {
    if (value !== undefined) el._value = value;
    el.dispatchEvent(new Event(type, { bubbles: true }));
  };
  const later = f => setTimeout(f, 0);
  const sheet = css => { const s = new CSSStyleSheet(); s.replaceSync(css); return s; };

  const inner = sheet(`
[hidden]{display:none!important}
[part=label]:empty,[part=unit]:empty,[part=error]:empty{display:none}
[part=label]{color:var(--dd-label-color)}
[part=box]{display:flex;align-items:center;border:1px solid var(--dd-border-color);border-radius:3px;background:#fff;min-width:0}
:host([invalid]) [part=box]{border-color:var(--dd-error-color)}
:host([disabled]) [part=box]{opacity:.55}
[part=input]{flex:1;min-width:0;border:0;outline:0;padding:5px 7px;font:inherit;background:none}
textarea[part=input]{height:var(--dd-text-area-field-height,5em);resize:vertical}
[part=unit]{padding:0 6px;color:var(--dd-label-color)}
[part=step]{border:0;border-left:1px solid var(--dd-border-color);background:#f3f4f6;width:26px;align-self:stretch;cursor:pointer}
:host(:not([has-controls])) [part=step]{display:none}
[part=error]{grid-column:-2/-1;color:var(--dd-error-color);font-size:.85em}
:host([data-field]){display:grid;grid-template-columns:var(--dd-label-width) minmax(0,1fr);gap:4px 12px;align-items:center}
:host([data-field]:not([label])),:host([label=""]){grid-template-columns:minmax(0,1fr)}
[data-check]{width:14px;height:14px;flex:none;justify-content:center;font-size:11px;line-height:1}
:host(dd-radio-button) [data-check]{border-radius:50%}
:host([checked]) [data-check]::after{content:'\\2713'}
:host(dd-radio-button[checked]) [data-check]::after{content:'\\25CF'}
[part=title]{flex:1;font-weight:600;min-width:0}
[part=close]{border:0;background:none;cursor:pointer;font:inherit;padding:2px 6px}
[part=body]{flex:1;overflow:auto;min-height:0;padding:12px var(--dd-page-padding-x)}
[part=footer]{padding:8px var(--dd-page-padding-x)}
[part=track]{flex:1;height:4px;background:#dde3ea;border-radius:2px;overflow:hidden;position:relative}
[part=bar]{height:100%;background:var(--dd-primary-color);width:calc(var(--dd-progress,0)*100%)}
:host([indeterminate]) [part=bar]{width:30%;position:absolute;animation:slide 1.2s linear infinite}
@keyframes slide{from{left:-30%}to{left:100%}}
[part=summary]{cursor:pointer}
[part=summary]::before{content:'\\25B8 '}
:host([opened]) [part=summary]::before{content:'\\25BE '}
:host(:not([opened])) [part=content]{display:none}`);
  const shadow = (el, html, delegatesFocus) => {
    const root = el.attachShadow({ mode: 'open', delegatesFocus: !!delegatesFocus });
    root.adoptedStyleSheets = [inner];
    root.innerHTML = html;
    return root;
  };

  document.adoptedStyleSheets = [...document.adoptedStyleSheets, sheet(`
:root{--dd-primary-color:#0a5ea8;--dd-border-color:#b9c2cc;--dd-label-color:#4b5563;--dd-error-color:#c0262d;--dd-label-width:13em;--dd-page-padding-x:16px;--dd-circular-progress-size:28px}
dd-template,dd-data-column,dd-data-sort-column,dd-data-tree-column,dd-tooltip{display:none}
dd-card-header[hide-close-button]:empty{display:none}
dd-button,.dd-button,dd-icon-button,.dd-icon-button,dd-link-button,dd-menu-item,dd-checkbox,dd-radio-button{cursor:pointer;user-select:none}
dd-button,.dd-button{display:inline-flex;align-items:center;justify-content:center;gap:6px;padding:6px 16px;border:1px solid var(--dd-border-color);border-radius:3px;background:#f6f7f9;color:inherit;text-decoration:none;white-space:nowrap}
dd-button[primary],.dd-button.dd-emphasis-high{background:var(--dd-primary-color);border-color:var(--dd-primary-color);color:#fff}
dd-icon-button,.dd-icon-button{display:inline-flex;align-items:center;padding:3px;border-radius:3px;color:inherit}
dd-icon-button[icon]::before,dd-icon,dd-attention::before,dd-item[icon]::before,dd-menu-item[icon]::before,dd-link-button:not([hide-icon])::before{content:'';display:inline-block;width:1.1em;height:1.1em;flex:none;border:1px solid;border-radius:2px;opacity:.5;box-sizing:border-box;vertical-align:middle}
dd-link-button{display:inline-flex;gap:4px;align-items:center;color:var(--dd-primary-color);text-decoration:underline}
:is(dd-button,dd-icon-button,dd-link-button,dd-menu-item,dd-checkbox,dd-radio-button,dd-radio-group)[disabled]{pointer-events:none;opacity:.45}
dd-toolbar{display:flex;align-items:center;gap:8px;min-width:0}
dd-attention{display:block;position:relative;padding:10px 12px 10px 2.6em;border-left:3px solid var(--dd-primary-color);background:#eef4fb}
dd-attention::before{position:absolute;left:12px;top:12px}
dd-item,dd-menu-item{display:flex;align-items:center;gap:8px;min-width:0}
dd-menu{display:flex;flex-direction:column}
dd-menu-item{padding:7px 12px}
dd-form-layout{display:grid;gap:10px;align-content:start}
dd-form-item{display:grid;grid-template-columns:var(--dd-label-width) minmax(0,1fr);gap:4px 12px;align-items:center}
dd-form-item::before{content:attr(label);color:var(--dd-label-color)}
dd-form-item:is(:not([label]),[label=""]){grid-template-columns:minmax(0,1fr)}
dd-form-item:is(:not([label]),[label=""])::before{display:none}
dd-checkbox,dd-radio-button{display:inline-flex;align-items:center;gap:8px}
dd-radio-group{display:flex;flex-direction:column;gap:8px}
dd-page,dd-card{display:flex;flex-direction:column;min-height:0}
dd-page{height:100%}
dd-card{background:#fff;border:1px solid #d8dde3;border-radius:4px}
dd-card-header,dd-dialog-header,dd-flyout-header{display:flex;align-items:center;gap:8px;padding:10px 16px;border-bottom:1px solid #e3e7eb}
dd-linear-progress{display:flex;align-items:center;gap:8px;min-width:60px}
dd-circular-progress{display:inline-block;width:var(--dd-circular-progress-size);height:var(--dd-circular-progress-size);border-radius:50%;flex:none;background:conic-gradient(var(--dd-primary-color) calc(var(--dd-progress,0)*1turn),#dde3ea 0)}
dd-circular-progress[indeterminate]{background:conic-gradient(var(--dd-primary-color) .3turn,#dde3ea 0);animation:dd-spin 1s linear infinite}
@keyframes dd-spin{to{transform:rotate(1turn)}}
dd-split-layout{display:flex;min-height:0;gap:4px}
dd-split-layout[orientation=vertical]{flex-direction:column}
dd-split-layout>*{flex:1 1 auto;min-width:0;min-height:0}
dd-data-table{display:block;overflow:auto;min-height:0;border:1px solid #d8dde3}
dd-data-table:not([height-by-rows]){height:100%}
.dd-dt{border-collapse:collapse;width:100%}
.dd-dt :is(th,td){padding:5px 10px;text-align:start;border-bottom:1px solid #eceff2}
.dd-dt th{font-weight:600;background:#f6f7f9;white-space:nowrap}
.dd-dt th[data-sortable]{cursor:pointer}
.dd-dt th[data-direction=asc]::after{content:' \\25B4'}
.dd-dt th[data-direction=desc]::after{content:' \\25BE'}
.dd-dt [data-align=end]{text-align:end}
.dd-dt [data-auto]{width:1%;white-space:nowrap}
.dd-dt tr[data-selectable]{cursor:pointer}
.dd-dt tr[data-selected] td{background:#dbe9f7}
.dd-dt-tree{display:flex;align-items:center}
.dd-dt-toggle{width:1.2em;flex:none;cursor:pointer}
.dd-dialog-overlay{position:fixed;inset:0;z-index:1000;display:flex;align-items:center;justify-content:center;background:#0004}
.dd-dialog-overlay.dd-modeless{background:none;pointer-events:none}
.dd-dialog-panel{pointer-events:auto;background:#fff;border-radius:4px;box-shadow:0 8px 32px #0004;display:flex;flex-direction:column;max-width:95vw;max-height:92vh;min-width:360px;overflow:hidden}
.dd-dialog-panel[data-size=medium]{min-width:640px;min-height:420px}
.dd-dialog-panel[data-size=large]{min-width:900px;min-height:600px}
.dd-dialog-panel[data-resizable]{resize:both}
.dd-dialog-panel>*{flex:1;min-height:0}
.dd-flyout-panel{position:fixed;z-index:1200;background:#fff;border:1px solid #d8dde3;border-radius:4px;box-shadow:0 4px 16px #0003;max-height:80vh;overflow:auto;min-width:160px}`)];

  // The components handle the click; Enter and space click too.
  class Clickable extends HTMLElement {
    connectedCallback() {
      if (!has(this, 'tabindex')) this.tabIndex = 0;
      this.onkeydown ??= e => {
        if ((e.key === 'Enter' || e.key === ' ') && e.target === this && !has(this, 'disabled')) { e.preventDefault(); this.click(); }
      };
      if (has(this, 'autofocus')) requestAnimationFrame(() => this.focus());
    }
  }
  ['dd-button', 'dd-icon-button', 'dd-link-button', 'dd-menu-item'].forEach(n => define(n, class extends Clickable { }));

  // value is the text; input is raised as the user types, change when the field is left.
  class Field extends HTMLElement {
    static observedAttributes = ['value', 'label', 'placeholder', 'disabled', 'readonly', 'error', 'unit'];
    constructor() {
      super();
      const steps = this.localName === 'dd-integer-field' ? '<button part="step" tabindex="-1">\u2212</button><button part="step" tabindex="-1">+</button>' : '';
      const root = shadow(this, `<label part="label"></label><div part="box"><slot name="prefix"></slot>${this.localName === 'dd-text-area-field'
        ? '<textarea part="input"></textarea>' : '<input part="input">'}<span part="unit"></span>${steps}<slot name="suffix"></slot></div><div part="error"></div><slot></slot>`, true);
      this._input = root.querySelector('[part=input]');
      if (this.localName === 'dd-password-field') this._input.type = 'password';
      this._input.addEventListener('change', () => fire(this, 'change'));
      root.querySelectorAll('[part=step]').forEach((b, i) => b.addEventListener('click', () => this._step(i ? 1 : -1)));
    }
    connectedCallback() {
      this.dataset.field = '';
      if (has(this, 'autofocus')) requestAnimationFrame(() => this.focus());
    }
    attributeChangedCallback(name, _, value) {
      const input = this._input, text = p => { this.shadowRoot.querySelector(`[part=${p}]`).textContent = value ?? ''; };
      if (name === 'value') { if (input.value !== (value ?? '')) input.value = value ?? ''; }
      else if (name === 'label') { text('label'); input.setAttribute('aria-label', value ?? ''); }
      else if (name === 'placeholder') input.placeholder = value ?? '';
      else if (name === 'disabled' || name === 'readonly') input[name === 'disabled' ? 'disabled' : 'readOnly'] = value !== null;
      else text(name);
    }
    get value() { return this._input.value; }
    set value(v) { this._input.value = v ?? ''; }
    get selectionStart() { return this._input.selectionStart; }
    get selectionEnd() { return this._input.selectionEnd; }
    setSelectionRange(start, end) { this._input.setSelectionRange(start, end); }
    _step(direction) {
      if (has(this, 'disabled') || has(this, 'readonly')) return;
      const number = (a, d) => (this.getAttribute(a) ?? '') === '' ? d : Number(this.getAttribute(a));
      this.value = String(Math.min(number('max', Infinity), Math.max(number('min', -Infinity), (parseInt(this.value, 10) || 0) + direction * number('step', 1))));
      this._input.dispatchEvent(new Event('input', { bubbles: true, composed: true }));
      fire(this, 'change');
    }
  }
  ['dd-text-field', 'dd-password-field', 'dd-integer-field', 'dd-text-area-field'].forEach(n => define(n, class extends Field { }));

  // value is "on" or "off"; checking a radio button unchecks the others of its group.
  class Check extends HTMLElement {
    constructor() {
      super();
      shadow(this, '<span part="box" data-check></span><slot></slot>');
      this.addEventListener('click', () => this._toggle());
      this.addEventListener('keydown', e => { if (e.key === ' ' && e.target === this) { e.preventDefault(); this._toggle(); } });
    }
    connectedCallback() {
      if (!has(this, 'tabindex')) this.tabIndex = 0;
    }
    get checked() { return has(this, 'checked'); }
    get value() { return this.checked ? 'on' : 'off'; }
    _toggle() {
      const group = this.closest('dd-radio-group');
      if (has(this, 'disabled') || has(this, 'readonly') || group?.hasAttribute('disabled')) return;
      if (this.localName === 'dd-radio-button') {
        if (this.checked) return;
        for (const other of (group ?? this.parentElement).querySelectorAll('dd-radio-button[checked]')) {
          if (other.closest('dd-radio-group') !== group) continue;
          other.removeAttribute('checked');
          fire(other, 'change');
        }
        this.setAttribute('checked', '');
      } else {
        this.toggleAttribute('checked');
        this.removeAttribute('indeterminate');
      }
      fire(this, 'change');
    }
  }
  ['dd-checkbox', 'dd-radio-button'].forEach(n => define(n, class extends Check { }));

  // The close button raises change "closeRequested" on the dialog or flyout, "closeRequest" on a card.
  class Header extends HTMLElement {
    static observedAttributes = ['hide-close-button', 'disable-close-button', 'close-button-tooltip'];
    constructor() {
      super();
      this._close = shadow(this, '<div part="title"><slot></slot></div><button part="close" aria-label="close">\u2715</button>').querySelector('button');
      this._close.addEventListener('click', e => {
        e.stopPropagation();
        const owner = this.owner;
        if (owner) fire(owner, 'change', owner.localName === 'dd-card' ? 'closeRequest' : 'closeRequested');
      });
    }
    attributeChangedCallback() {
      this._close.hidden = has(this, 'hide-close-button');
      this._close.disabled = has(this, 'disable-close-button');
      this._close.title = this.getAttribute('close-button-tooltip') ?? '';
    }
    get owner() { return this.closest('.dd-dialog-panel, .dd-flyout-panel')?.owner ?? this.closest('dd-card'); }
  }
  ['dd-card-header', 'dd-dialog-header', 'dd-flyout-header'].forEach(n => define(n, class extends Header { }));

  define('dd-card', class extends HTMLElement {
    constructor() { super(); shadow(this, '<slot name="header"></slot><slot></slot>'); }
    get value() { return this._value; }
  });

  define('dd-page', class extends HTMLElement {
    constructor() {
      super();
      const footer = shadow(this, '<div part="body"><slot></slot></div><div part="footer" hidden><slot name="footer"></slot></div>').querySelector('[name=footer]');
      footer.addEventListener('slotchange', () => { footer.parentNode.hidden = !footer.assignedNodes().length; });
    }
  });

  define('dd-expander', class extends HTMLElement {
    constructor() {
      super();
      shadow(this, '<div part="summary"><slot name="summary"></slot></div><div part="content"><slot></slot></div>').firstChild.onclick = () => {
        if (has(this, 'disabled')) return;
        fire(this, 'change', this.toggleAttribute('opened'));
      };
    }
    get value() { return this._value; }
  });

  define('dd-linear-progress', class extends HTMLElement {
    static observedAttributes = ['progress', 'label'];
    constructor() { super(); shadow(this, '<div part="track"><div part="bar"></div></div><span part="label"></span>'); }
    attributeChangedCallback(name, _, value) {
      if (name === 'progress') this.style.setProperty('--dd-progress', Number(value) || 0);
      else this.shadowRoot.lastChild.textContent = value ?? '';
    }
  });
  define('dd-circular-progress', class extends HTMLElement {
    static observedAttributes = ['progress'];
    attributeChangedCallback(_, __, value) { this.style.setProperty('--dd-progress', Number(value) || 0); }
  });

  // A tooltip is its parent's title.
  define('dd-tooltip', class extends HTMLElement {
    connectedCallback() {
      const apply = () => { if (this.parentElement) this.parentElement.title = this.textContent.trim(); };
      (this._observer ??= new MutationObserver(apply)).observe(this, { childList: true, subtree: true, characterData: true });
      apply();
    }
    disconnectedCallback() { this._observer.disconnect(); }
  });

  // Dialogs and flyouts show their dd-template's content in a layer at the end of the body, outside
  // their owner, so that the content raises no events on it.
  const layers = new Set();
  class Layer extends HTMLElement {
    static observedAttributes = ['opened', 'modeless', 'resizable', 'min-size'];
    constructor() {
      super();
      this._panel = document.createElement('div');
      this._panel.className = this.localName + '-panel';
      this._panel.owner = this;
      this._layer = this._panel;
      this._observer = new MutationObserver(() => this._adopt());
    }
    get value() { return this._value; }
    get opened() { return has(this, 'opened'); }
    connectedCallback() {
      this._observer.observe(this, { childList: true, subtree: true });
      layers.add(this);
      this._adopt();
      this._sync();
    }
    disconnectedCallback() {
      this._observer.disconnect();
      queueMicrotask(() => {
        if (this.isConnected) return;
        layers.delete(this);
        this._layer.remove();
      });
    }
    attributeChangedCallback() { if (this.isConnected) this._sync(); }
    _adopt() {
      const content = [...this.children].find(c => c.localName === 'dd-template')?.firstElementChild;
      if (content && content.parentNode !== this._panel) this._panel.replaceChildren(content);
    }
  }

  // Moved by its header or resized, a dialog raises input with its bounds as JSON.
  define('dd-dialog', class extends Layer {
    constructor() {
      super();
      this._layer = document.createElement('div');
      this._layer.className = 'dd-dialog-overlay';
      this._layer.append(this._panel);
      this._panel.addEventListener('mousedown', e => this._drag(e));
      this._panel.addEventListener('mouseup', () => this._report());
    }
    _sync() {
      const overlay = this._layer, wasOpen = !overlay.hidden && overlay.isConnected;
      overlay.hidden = !this.opened;
      overlay.classList.toggle('dd-modeless', has(this, 'modeless'));
      this._panel.toggleAttribute('data-resizable', has(this, 'resizable'));
      this._panel.dataset.size = this.getAttribute('min-size') ?? '';
      if ((this.opened && !wasOpen) || !overlay.isConnected) document.body.append(overlay);
    }
    get bounds() { const r = this._panel.getBoundingClientRect(); return { x: r.x, y: r.y, width: r.width, height: r.height }; }
    set bounds(b) {
      if (!b) return;
      Object.assign(this._panel.style, { position: 'absolute', left: b.x + 'px', top: b.y + 'px', width: b.width + 'px', height: b.height + 'px' });
      this._last = JSON.stringify(this.bounds);
    }
    _report() {
      const json = JSON.stringify(this.bounds);
      if ((has(this, 'draggable') || has(this, 'resizable')) && json !== this._last) fire(this, 'input', this._last = json);
    }
    _drag(e) {
      if (!has(this, 'draggable') || e.button !== 0 || !e.target.closest('dd-dialog-header') || e.target.closest('button')) return;
      e.preventDefault();
      const start = this.bounds, dx = e.clientX - start.x, dy = e.clientY - start.y;
      const move = m => Object.assign(this._panel.style, { position: 'absolute', left: m.clientX - dx + 'px', top: m.clientY - dy + 'px' });
      const up = () => { removeEventListener('mousemove', move); removeEventListener('mouseup', up); this._report(); };
      addEventListener('mousemove', move);
      addEventListener('mouseup', up);
    }
  });

  // Opens by its target ("for", else its parent) on the placement side; raises change "closed" on a
  // click outside or, with close-on-button-click, on a button in it.
  define('dd-flyout', class extends Layer {
    constructor() {
      super();
      this._panel.addEventListener('click', e => {
        if (has(this, 'close-on-button-click') && e.target.closest('dd-menu-item, dd-button, dd-icon-button, dd-link-button')) later(() => fire(this, 'change', 'closed'));
      });
    }
    get target() { return document.getElementById(this.getAttribute('for') ?? '') ?? this.parentElement; }
    _sync() {
      const panel = this._panel;
      panel.hidden = !this.opened;
      if (!panel.isConnected) document.body.append(panel);
      if (this.opened) requestAnimationFrame(() => this.updatePosition());
    }
    updatePosition() {
      const target = this.target, panel = this._panel, place = this.getAttribute('placement');
      if (!target || !this.opened) return;
      const r = target.getBoundingClientRect(), h = panel.offsetHeight;
      let top = place === 'top' ? r.top - h - 4 : place === 'right' ? r.top : r.bottom + 4;
      if (top < 0 || top + h > innerHeight) top = place === 'top' ? r.bottom + 4 : Math.max(0, r.top - h - 4);
      panel.style.top = top + 'px';
      panel.style.left = Math.max(0, Math.min(place === 'right' ? r.right + 4 : r.left, innerWidth - panel.offsetWidth - 4)) + 'px';
    }
  });

  addEventListener('pointerdown', e => {
    const path = e.composedPath();
    for (const l of layers) {
      if (l.localName === 'dd-flyout' && l.opened && has(l, 'close-on-outside-click') && !path.includes(l._panel) && !path.includes(l.target))
        later(() => fire(l, 'change', 'closed'));
    }
  }, true);
  addEventListener('resize', () => layers.forEach(l => l.updatePosition?.()));

  // dataProvider({ page, pageSize, parentId, sortOrders }) gives the rows of the root (parentId 0)
  // or of a row: { id, hasChildren, isExpanded, selectable, "<col>": { value } }; a cell shows the
  // value at its column's path, or its dd-template "DD-CELL-TEMPLATE-<id>". change: the table's
  // "<id>" ("0": none) or "dblclick=<id>"; a column's "sort:<direction>", "expanded:<id>", "collapsed:<id>".
  const columnTags = ['dd-data-column', 'dd-data-sort-column', 'dd-data-tree-column'];
  columnTags.forEach(n => define(n, class extends HTMLElement { get value() { return this._value; } }));
  define('dd-data-table', class extends HTMLElement {
    static observedAttributes = ['selected-item-id'];
    constructor() {
      super();
      this._rows = [];
      this._children = new Map();
      this._loads = 0;
      this._observer = new MutationObserver(list => {
        const outside = list.filter(m => !this._grid.contains(m.target));
        if (outside.length) this._schedule(outside.some(m => m.type === 'attributes' && columnTags.includes(m.target.localName)));
      });
    }
    get value() { return this._value; }
    get dataProvider() { return this._provider; }
    set dataProvider(provider) { this._provider = provider; this._reload(); }
    connectedCallback() {
      if (!this._grid) {
        this._grid = document.createElement('table');
        this._grid.className = 'dd-dt';
        this._grid.onclick = e => this._click(e);
        this._grid.ondblclick = e => this._click(e, true);
      }
      if (this._grid.parentNode !== this) this.prepend(this._grid);
      this._observer.observe(this, { childList: true, subtree: true, attributes: true });
      this._schedule(true);
    }
    disconnectedCallback() { this._observer.disconnect(); }
    attributeChangedCallback() {
      const id = this.getAttribute('selected-item-id');
      this._grid?.querySelectorAll('tbody tr').forEach(tr => tr.toggleAttribute('data-selected', tr.dataset.id === id));
    }
    get _columns() { return [...this.children].filter(c => columnTags.includes(c.localName) && !has(c, 'hidden')); }
    _sortOrders() {
      if (this._sort === undefined) {
        const column = this._columns.find(c => c.localName === 'dd-data-sort-column' && c.getAttribute('direction'));
        this._sort = column ? { column, direction: column.getAttribute('direction') } : null;
      }
      return this._sort ? [{ path: this._sort.column.getAttribute('path'), direction: this._sort.direction }] : [];
    }
    async _fetch(parentId) {
      const items = await this._provider({ page: 0, pageSize: 100000, parentId, sortOrders: this._sortOrders() });
      this._children.set(parentId, items);
      for (const item of items) if (item.hasChildren && item.isExpanded) await this._fetch(item.id);
    }
    async _reload() {
      const load = ++this._loads;
      this._children = new Map();
      try { if (this._provider) await this._fetch(0); } catch (e) { console.warn(e); }
      if (load === this._loads) this._schedule(true);
    }
    _flatten(parentId = 0, level = 0, rows = []) {
      for (const item of this._children.get(parentId) ?? []) {
        rows.push({ item, level });
        if (item.hasChildren && item.isExpanded) this._flatten(item.id, level + 1, rows);
      }
      return rows;
    }
    _schedule(full) {
      this._full ||= full;
      if (this._pending) return;
      this._pending = true;
      requestAnimationFrame(() => {
        this._pending = false;
        if (this._full) this._render();
        this._full = false;
        this._placeTemplates();
      });
    }
    _render() {
      const columns = this._columns, grid = this._grid, layout = (cell, c, i) => {
        cell.dataset.column = i;
        if (c.getAttribute('align')) cell.dataset.align = c.getAttribute('align');
        if (has(c, 'auto-width')) cell.dataset.auto = '';
        cell.style.width = c.getAttribute('width') ?? '';
      };
      this._rows = this._flatten();
      grid.replaceChildren();
      if (!columns.every(c => has(c, 'hide-header'))) {
        const tr = grid.createTHead().insertRow();
        columns.forEach((c, i) => {
          const th = tr.appendChild(document.createElement('th'));
          layout(th, c, i);
          if (has(c, 'has-header-template')) th.dataset.template = 'DD-HEADER-TEMPLATE';
          else th.textContent = c.getAttribute('header') ?? '';
          if (c.localName === 'dd-data-sort-column') th.dataset.sortable = '';
          if (this._sort?.column === c) th.dataset.direction = this._sort.direction;
        });
      }
      const body = grid.createTBody();
      this._rows.forEach(({ item, level }, index) => {
        const tr = body.insertRow();
        tr.dataset.id = item.id;
        tr.dataset.index = index;
        if (!has(this, 'selection-disabled') && item.selectable !== false) tr.dataset.selectable = '';
        columns.forEach((c, i) => {
          let cell = tr.insertCell();
          layout(cell, c, i);
          if (c.localName === 'dd-data-tree-column') {
            cell.innerHTML = `<span class="dd-dt-tree" style="padding-inline-start:${level * 1.3}em"><span class="dd-dt-toggle">${item.hasChildren ? item.isExpanded ? '\u25BE' : '\u25B8' : ''}</span><span></span></span>`;
            cell = cell.querySelector('.dd-dt-tree > :last-child');
          }
          if (has(c, 'has-cell-template')) cell.dataset.template = 'DD-CELL-TEMPLATE-' + item.id;
          else cell.textContent = (c.getAttribute('path') ?? '').split('.').reduce((v, key) => v?.[key], item) ?? '';
        });
      });
      this.attributeChangedCallback();
    }
    // The content moves into its cell; Blazor keeps updating it there.
    _placeTemplates() {
      const columns = this._columns;
      for (const cell of this._grid.querySelectorAll('[data-template]')) {
        const column = columns[cell.closest('[data-column]').dataset.column];
        const template = [...(column?.children ?? [])].find(t => t.localName === 'dd-template' && t.id === cell.dataset.template);
        if (template?.firstElementChild) template._content = template.firstElementChild;
        const content = template?._content;
        if (content && content.parentNode !== cell) cell.replaceChildren(content);
      }
    }
    _click(e, double) {
      const cell = e.target.closest('th, td'), column = this._columns[cell?.dataset.column];
      if (!cell || double && cell.localName === 'th') return;
      if (cell.localName === 'th') return this._sortBy(column);
      const tr = cell.parentNode, item = this._rows[tr.dataset.index].item, id = String(item.id);
      if (e.target.closest('.dd-dt-toggle')) return double || this._toggle(column, item);
      if (e.target.closest('dd-button, dd-icon-button, dd-link-button, dd-checkbox, a, input')) return;
      if (double) return fire(this, 'change', 'dblclick=' + id);
      const selected = this.getAttribute('selected-item-id') === id;
      if (!tr.hasAttribute('data-selectable') || selected && !has(this, 'deselection-enabled')) return;
      this.setAttribute('selected-item-id', selected ? '' : id);
      fire(this, 'change', selected ? '0' : id);
    }
    _sortBy(column) {
      if (column?.localName !== 'dd-data-sort-column') return;
      this._sortOrders();
      const previous = this._sort;
      const direction = previous?.column !== column ? 'asc' : previous.direction === 'asc' ? 'desc' : null;
      if (previous && previous.column !== column) fire(previous.column, 'change', 'sort:none');
      this._sort = direction && { column, direction };
      fire(column, 'change', 'sort:' + (direction ?? 'none'));
      this._reload();
    }
    async _toggle(column, item) {
      item.isExpanded = !item.isExpanded;
      fire(column, 'change', (item.isExpanded ? 'expanded:' : 'collapsed:') + item.id);
      if (item.isExpanded && !this._children.has(item.id)) await this._fetch(item.id);
      this._schedule(true);
    }
    // Expands the rows at the ancestor indexes (root first), then scrolls to the row.
    async scrollToIndex(rowIndex, ancestorIndexes) {
      for (const index of ancestorIndexes ?? []) {
        const item = this._flatten()[index]?.item;
        if (!item?.hasChildren) throw new Error('No row to expand at ' + index);
        item.isExpanded = true;
        if (!this._children.has(item.id)) await this._fetch(item.id);
      }
      this._render();
      this._placeTemplates();
      const tr = this._grid.tBodies[0].rows[rowIndex];
      if (!tr) throw new Error('No row at ' + rowIndex);
      tr.scrollIntoView({ block: 'nearest' });
    }
  });
})();
