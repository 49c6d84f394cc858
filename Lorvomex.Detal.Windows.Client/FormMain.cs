/*
 * Hosts the shared Blazor UI inside a borderless, maximized Windows Forms window. The constructor
 * marks the application lifecycle active and hooks the close events. It then runs one-off setup in
 * a short-lived scope: permissions, translations and local database initialization. Finally it
 * points the web view at the host page and root component. On closing, the lifecycle is set
 * inactive, and once the window has closed the whole process exits.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Windows.Client;

public class FormMain : Form
{
    private readonly IApplicationLifecycleService applicationLifecycleService;
    public FormMain(IServiceProvider serviceProvider, IApplicationLifecycleService applicationLifecycleService)
    {
        InitializeComponent();

        this.applicationLifecycleService = applicationLifecycleService;

        // Stays true for the form's lifetime; FormMain_FormClosing sets it back to false before
        // the window goes away.
        applicationLifecycleService.SetActive(true);

        this.FormClosing += FormMain_FormClosing;
        this.FormClosed += FormMain_FormClosed;

        this.WindowState = FormWindowState.Maximized;
        this.FormBorderStyle = FormBorderStyle.None;

        // The scope is disposed right after setup, so scoped services resolved here do not outlive
        // the constructor.
        using (var scope = serviceProvider.CreateScope())
        {
            Lorvomex.Detal.Client.Auth.Bootstrapper.InstallPermissions<Server.Shared.WellKnown.Permission>(scope.ServiceProvider);
            Lorvomex.Detal.Common.Application.Bootstrapper.InstallTranslations(scope.ServiceProvider);

            // The database is initialized before the web view is configured.
            var context = scope.ServiceProvider.GetRequiredService<Lorvomex.Detal.Common.DAL.Services.LiteDbContext>();
            context.Initialize();
        }

        // Konfiguracja BlazorWebView
        this.blazorWebView.HostPage = "wwwroot\\index.html";
        // The web view resolves services from the provider passed to the constructor, not from the
        // disposed setup scope.
        this.blazorWebView.Services = serviceProvider;
        // "#app" is the CSS selector of the element in index.html where Common.UI.App is mounted.
        this.blazorWebView.RootComponents.Add<Common.UI.App>("#app");

        this.blazorWebView.BlazorWebViewInitialized += BlazorWebViewInitialized;


    }

    private void FormMain_FormClosing(object? sender, FormClosingEventArgs e)
    {
        applicationLifecycleService.SetActive(false);
    }

    private void FormMain_FormClosed(object? sender, FormClosedEventArgs e)
    {
        // Ends the process with exit code 0 as soon as the window has closed.
        Environment.Exit(0);
    }

    private void BlazorWebViewInitialized(object sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs args)
    {
        // Disables WebView2 form autofill, password saving and swipe navigation for the embedded
        // page.
        args.WebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
        args.WebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
        args.WebView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer? components = null;
    private Microsoft.AspNetCore.Components.WebView.WindowsForms.BlazorWebView blazorWebView;

    private void InitializeComponent()
    {
        this.blazorWebView = new Microsoft.AspNetCore.Components.WebView.WindowsForms.BlazorWebView();
        this.SuspendLayout();

        this.blazorWebView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.blazorWebView.Location = new System.Drawing.Point(0, 0);
        this.blazorWebView.Name = "blazorWebView1";
        this.blazorWebView.Size = new System.Drawing.Size(1280, 720);
        this.blazorWebView.TabIndex = 0;
        this.blazorWebView.Text = "blazorWebView1";

        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(1280, 720);
        this.Controls.Add(this.blazorWebView);
        this.MinimumSize = new System.Drawing.Size(1280+16, 720 + 39);
        this.Name = "FormMain";
        this.Text = "Form1";
        this.ResumeLayout(false);
    }

    #endregion
}
