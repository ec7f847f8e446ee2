/*
 * Builds the page in code, layering three web views, a loading overlay and a progress counter in
 * one grid cell. Each layer's visibility is bound to flags on the view model's State and Sync, and
 * the button handlers flip those flags to switch between the second browser and the pop-up.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using LayoutManager;
using Color = Xamarin.Forms.Color;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;
using Core.LibV2;
using CommunityToolkit.Mvvm.ComponentModel;
using static BaseAppFrameWorkV2.ComponentModel;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.Input;
using System.Dynamic;
namespace BaseAppFrameWorkV2;
public  partial class MainPage : ContentPage
{
    private readonly ViewModel viewModel = new ViewModel();
    private readonly HttpServer httpServer = new HttpServer();
    private LMWebView mainWebView;
    private LMWebView secondWebView;
    private LMWebView popupWebView;
    private AbsoluteLayout loadingLayout;
    private AbsoluteLayout progressLayout;
    /// <summary>
    /// The web view whose page may send PayWeChat and whose links a release build opens outside.
    /// </summary>
    private WebView connectWebView;
    private string payName;
    private string sixinId;
    private string libraId;

    private LogService LogSrv { get; } = new LogService();

    public MainPage()
    {
        // Must run first, because it creates mainWebView, which the next two lines would otherwise
        // find null.
        InitializeComponent();
        this.BindingContext = this.viewModel;
        this.connectWebView = mainWebView;
        mainWebView.Source = GConfig.BaseUrl;
    }

    private void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
    {
        loadingLayout.IsVisible = false;
    }

    private void OnCloseClicked(object sender, EventArgs e)
    {
        this.viewModel.State.ShowSecondBrowser = false;
        this.viewModel.State.ShowPopup = false;
    }

    private void OnContinueClicked(object sender, EventArgs e)
    {
        // Continue swaps the second browser for the pop-up, while Close clears both flags.
        this.viewModel.State.ShowSecondBrowser = false;
        this.viewModel.State.ShowPopup = true;
    }

    /// <summary>
    /// The grid gets no rows or columns, so every layer shares one cell and later children draw
    /// over earlier ones.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        // Main browser
        var mainLayout = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };
        mainLayout.SetBinding(VisualElement.IsVisibleProperty, "State.ShowMainBrowser");

        mainWebView = new LMWebView
        {
            StyleId = "mainWebView",
            BrowserName = "mainWebView",
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        mainWebView.Navigated += OnWebViewNavigated;
        mainWebView.Navigating += OnWebViewNavigating;
        mainLayout.Children.Add(mainWebView);
        root.Children.Add(mainLayout);

        // Second browser with its action buttons
        var secondLayout = new StackLayout();
        secondLayout.SetBinding(VisualElement.IsVisibleProperty, "State.ShowSecondBrowser");
        secondLayout.Margin = new Thickness(0);
        secondLayout.Padding = new Thickness(0);
        secondLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

        var buttonBar = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(1),
            HeightRequest = 40
        };

        var closeButton = new Button
        {
            Text = "Close",
            CornerRadius = 5,
            BackgroundColor = Color.FromHex("#2196F3"),
            TextColor = Color.White
        };
        closeButton.Clicked += OnCloseClicked;
        buttonBar.Children.Add(closeButton);

        var continueButton = new Button
        {
            Text = "Continue",
            CornerRadius = 5,
            BackgroundColor = Color.FromHex("#2196F3"),
            TextColor = Color.White
        };
        continueButton.Clicked += OnContinueClicked;
        buttonBar.Children.Add(continueButton);
        secondLayout.Children.Add(buttonBar);

        secondWebView = new LMWebView
        {
            StyleId = "secondWebView",
            BrowserName = "secondWebView",
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        secondWebView.Navigated += OnWebViewNavigated;
        secondLayout.Children.Add(secondWebView);
        root.Children.Add(secondLayout);

        // Pop-up browser with a close image
        var popupLayout = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };
        popupLayout.SetBinding(VisualElement.IsVisibleProperty, "State.ShowPopup");
        popupLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
        popupLayout.BackgroundColor = Color.FromHex("#E0E0E0");

        var closeImageButton = new ImageButton
        {
            Source = ImageSource.FromFile("close.png"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Color.Transparent,
            Margin = new Thickness(0, 5, 8, 0),
            WidthRequest = 30
        };
        closeImageButton.Clicked += OnCloseClicked;
        popupLayout.Children.Add(closeImageButton);

        popupWebView = new LMWebView
        {
            StyleId = "popupWebView",
            BrowserName = "secondWebView",
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        popupWebView.Navigating += OnWebViewNavigating;
        popupWebView.Navigated += OnWebViewNavigated;
        popupWebView.Margin = new Thickness(0, -5, 0, 0);
        popupLayout.Children.Add(popupWebView);
        root.Children.Add(popupLayout);

        // Loading indicator
        loadingLayout = new AbsoluteLayout
        {
            StyleId = "loadingLayout",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        var loadingStack = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };

        var activityIndicator = new ActivityIndicator
        {
            IsRunning = true,
            Margin = new Thickness(50)
        };
        activityIndicator.SetBinding(ActivityIndicator.ColorProperty, "State.IndicatorColor");
        loadingStack.Children.Add(activityIndicator);

        var loadingLabel = new Label
        {
            Text = "Loading...",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Color.Black
        };
        loadingStack.Children.Add(loadingLabel);
        loadingLayout.Children.Add(loadingStack);
        root.Children.Add(loadingLayout);

        // Progress counter
        progressLayout = new AbsoluteLayout
        {
            StyleId = "progressLayout"
        };
        progressLayout.SetBinding(VisualElement.IsVisibleProperty, "Sync.Progress.IsVisible");

        var progressGrid = new Grid();
        AbsoluteLayout.SetLayoutBounds(progressGrid, new Rectangle(0.5, 0.56, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        progressGrid.VerticalOptions = LayoutOptions.FillAndExpand;
        progressGrid.HorizontalOptions = LayoutOptions.Center;
        AbsoluteLayout.SetLayoutFlags(progressGrid, AbsoluteLayoutFlags.PositionProportional);
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var currentLabel = new Label();
        currentLabel.SetBinding(Label.TextProperty, new Binding("Sync.Progress.Current", stringFormat: "{0} "));
        currentLabel.VerticalOptions = LayoutOptions.FillAndExpand;
        currentLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
        currentLabel.VerticalTextAlignment = TextAlignment.Center;
        currentLabel.HorizontalTextAlignment = TextAlignment.End;
        currentLabel.TextColor = Color.Black;
        progressGrid.Children.Add(currentLabel);

        var separatorLabel = new Label
        {
            Text = "/",
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Color.Black
        };
        Grid.SetColumn(separatorLabel, 1);
        progressGrid.Children.Add(separatorLabel);

        var totalLabel = new Label();
        totalLabel.SetBinding(Label.TextProperty, new Binding("Sync.Progress.Total", stringFormat: " {0}"));
        Grid.SetColumn(totalLabel, 2);
        totalLabel.VerticalOptions = LayoutOptions.FillAndExpand;
        totalLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
        totalLabel.VerticalTextAlignment = TextAlignment.Center;
        totalLabel.HorizontalTextAlignment = TextAlignment.Start;
        totalLabel.TextColor = Color.Black;
        progressGrid.Children.Add(totalLabel);

        progressLayout.Children.Add(progressGrid);
        root.Children.Add(progressLayout);

        Content = root;
    }
}
