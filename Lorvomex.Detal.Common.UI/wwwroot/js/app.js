// Funkcje JS wywoływane przez ekrany Lorvomex.Detal.Common.UI (IJSRuntime): klawiatura ekranowa, skaner kodów, zegar.
(function () {
    const isTextField = el => !!el && (el.tagName === 'TEXTAREA' ||
        (el.tagName === 'INPUT' && !['checkbox', 'radio', 'button', 'submit', 'hidden', 'file'].includes(el.type)));
    const isNumericField = el => ['numeric', 'decimal'].includes(el.inputMode) || el.type === 'number';
    const notify = el => {
        el.dispatchEvent(new Event('input', { bubbles: true }));
        el.dispatchEvent(new Event('change', { bubbles: true }));
    };

    let layout = null;
    let field = null;

    function showFor(el) {
        field = el;
        if (!layout) return;
        if (isNumericField(el)) layout.invokeMethodAsync('ShowNumericKeyboard', el.pattern || el.step || '', el.id || '');
        else layout.invokeMethodAsync('ShowKeyboard');
    }

    document.addEventListener('focusin', e => { if (isTextField(e.target)) showFor(e.target); });
    document.addEventListener('mousedown', e => {
        if (!layout || isTextField(e.target) || e.target.closest('.KeyboardContainer')) return;
        field = null;
        layout.invokeMethodAsync('HideKeyboard');
    });

    function keepFocus() {
        document.querySelectorAll('.KeyboardContainer').forEach(c => {
            if (c.dataset.oskNoFocus) return;
            c.dataset.oskNoFocus = '1';
            c.addEventListener('mousedown', e => e.preventDefault());
        });
    }

    window.OSK = {
        setMainLayout: ref => { layout = ref; },
        disableFocusForKeyboard: keepFocus,
        disableFocusForNumericKeyboard: keepFocus,
        showNumericKeyboardForField: id => { const el = document.getElementById(id); if (el) { el.focus(); showFor(el); } },
        selectInput: id => { const el = document.getElementById(id); if (el) { el.focus(); el.select(); } },
        sendKey: key => {
            if (!field) return;
            const s = field.selectionStart ?? field.value.length, e = field.selectionEnd ?? s;
            field.value = field.value.slice(0, s) + key + field.value.slice(e);
            field.setSelectionRange?.(s + key.length, s + key.length);
            notify(field);
        },
        backspace: () => {
            if (!field) return;
            let s = field.selectionStart ?? field.value.length, e = field.selectionEnd ?? s;
            if (s === e && s > 0) s--;
            field.value = field.value.slice(0, s) + field.value.slice(e);
            field.setSelectionRange?.(s, s);
            notify(field);
        },
        enter: () => {
            if (!field) return;
            for (const type of ['keydown', 'keyup'])
                field.dispatchEvent(new KeyboardEvent(type, { key: 'Enter', code: 'Enter', keyCode: 13, bubbles: true }));
            notify(field);
        }
    };

    // Skaner kodów kreskowych działający jak klawiatura: szybko wpisane znaki zakończone Enterem.
    let scanner = null, buffer = '', last = 0;
    document.addEventListener('keydown', e => {
        const now = Date.now();
        if (now - last > 50) buffer = '';
        last = now;
        if (e.key === 'Enter') {
            if (scanner && buffer.length >= 3) scanner.invokeMethodAsync('BarcodeScanned', buffer);
            buffer = '';
        } else if (e.key.length === 1) {
            buffer += e.key;
        }
    }, true);

    window.BarcodeScanner = { setScannerService: ref => { scanner = ref; } };

    const pad = n => String(n).padStart(2, '0');
    window.CurrentTime = {
        start: el => setInterval(() => {
            const d = new Date();
            el.textContent = `${d.getFullYear()}-${pad(d.getMonth() + 1)}-${pad(d.getDate())} ${pad(d.getHours())}:${pad(d.getMinutes())}:${pad(d.getSeconds())}`;
        }, 1000)
    };

    window.scrollToElement = id => document.getElementById(id)?.scrollIntoView({ block: 'nearest', behavior: 'smooth' });
})();
