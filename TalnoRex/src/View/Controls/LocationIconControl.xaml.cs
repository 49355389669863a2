/*
 * Shows a location's device icon on a tinted background, driven by a LocationVo data context. The
 * context's DeviceType is copied into the DeviceType dependency property, and each change reloads
 * a bitmap resource chosen by type and size. IsConnected changes re-tint the BackgroundColor brush
 * with an eased animation. Small, true by default, selects the small images and connection-based
 * tints. When it is false, the control instead uses a fixed accent tint and eases to
 * BackgroundColorHover while the pointer is over it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Artefact.Animation;
using TalnoRex.ViewModel.Vo;
using JetBrains.Annotations;

namespace TalnoRex.View.Controls
{
  public partial class LocationIconControl : INotifyPropertyChanged
  {
    /// <summary>
    /// The default NotLoaded has no case in UpdateImage and maps to UnknownImage. The callback
    /// reloads the image on every change, including changes made through bindings that bypass the
    /// property setter.
    /// </summary>
    public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register(
      "DeviceType",
      typeof (DeviceType),
      typeof (LocationIconControl),
      new PropertyMetadata(DeviceType.NotLoaded, PropertyChangedCallback));

    /// <summary>
    /// Brush whose Color UpdateColor, Highlight and Normal animate. BackgroundColorNormal replaces
    /// it.
    /// </summary>
    public static readonly DependencyProperty BackgroundColorProperty =
      DependencyProperty.Register(
        "BackgroundColor",
        typeof (SolidColorBrush),
        typeof (LocationIconControl),
        new PropertyMetadata(null));

    private Color _backgroundColorHover;
    private Color _backgroundColorNormal;
    private LocationVo _dataContext;
    private BitmapImage _image;

    /// <summary>
    /// Starts true, so no hover handlers are attached until Small is set to false.
    /// </summary>
    private bool _small = true;

    public LocationIconControl()
    {
      InitializeComponent();

      RegisterName("Self", this);

      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }

      DataContextChanged += OnDataContextChanged;
    }

    public bool Small
    {
      get { return _small; }
      set
      {
        if (value.Equals(_small))
        {
          return;
        }
        _small = value;
        if (value)
        {
          MouseEnter -= OnMouseEnter;
          MouseLeave -= OnMouseLeave;
        } else
        {
          MouseEnter += OnMouseEnter;
          MouseLeave += OnMouseLeave;
        }
        // Image resource names carry a "Small" suffix, so a size change has to reload the image,
        // and the tint depends on the size too.
        UpdateImage();
        // UpdateColor throws without a location, so the tint is refreshed only once a context
        // exists.
        if (_dataContext != null)
          UpdateColor();
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Set only by UpdateImage.
    /// </summary>
    public BitmapImage Image
    {
      get { return _image; }
      private set
      {
        if (Equals(value, _image))
        {
          return;
        }
        _image = value;
        OnPropertyChanged();
      }
    }

    public Color BackgroundColorHover
    {
      get { return _backgroundColorHover; }
      set
      {
        if (value.Equals(_backgroundColorHover))
        {
          return;
        }
        _backgroundColorHover = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Installs a new brush of this color, so later eases animate the new brush rather than the old
    /// one.
    /// </summary>
    public Color BackgroundColorNormal
    {
      get { return _backgroundColorNormal; }
      set
      {
        if (value.Equals(_backgroundColorNormal))
        {
          return;
        }
        _backgroundColorNormal = value;
        BackgroundColor = new SolidColorBrush(value);
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public SolidColorBrush BackgroundColor
    {
      get { return (SolidColorBrush) GetValue(BackgroundColorProperty); }
      set { SetValue(BackgroundColorProperty, value); }
    }

    /// <summary>
    /// Registered only for DeviceTypeProperty, and it throws for any other owner type.
    /// </summary>
    private static void PropertyChangedCallback(
      DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      var control = dependencyObject as LocationIconControl;
      if (control == null)
      {
        throw new Exception();
      }
      if (dependencyPropertyChangedEventArgs.Property == DeviceTypeProperty)
      {
        control.UpdateImage();
      }
    }

    /// <summary>
    /// WPF skips the callback when the value is unchanged, so the explicit UpdateImage call still
    /// reloads the image on a same-value assignment.
    /// </summary>
    public DeviceType DeviceType
    {
      get { return (DeviceType) GetValue(DeviceTypeProperty); }
      set
      {
        SetValue(DeviceTypeProperty, value);
        UpdateImage();
      }
    }

    /// <summary>
    /// Throws when the old context is not a LocationVo. A new context that is not a LocationVo is
    /// ignored.
    /// </summary>
    private void OnDataContextChanged(object sender,
      DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      if (dependencyPropertyChangedEventArgs.OldValue != null)
      {
        var oldLocationVo = dependencyPropertyChangedEventArgs.OldValue as LocationVo;
        if (oldLocationVo == null)
        {
          throw new Exception("wrong datacontext");
        }
        oldLocationVo.PropertyChanged -= LocationOnPropertyChanged;
      }

      if (!(dependencyPropertyChangedEventArgs.NewValue is LocationVo))
      {
        return;
      }
      _dataContext = (LocationVo) dependencyPropertyChangedEventArgs.NewValue;

      // Tints first, then loads the device image, then subscribes to later changes.
      UpdateColor();
      DeviceType = _dataContext.DeviceType;
      _dataContext.PropertyChanged += LocationOnPropertyChanged;
    }

    /// <summary>
    /// Only DeviceType and IsConnected affect the display.
    /// </summary>
    private void LocationOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      if (_dataContext == null)
      {
        throw new Exception("wrong datacontext");
      }

      switch (propertyChangedEventArgs.PropertyName)
      {
        case "DeviceType":
          DeviceType = _dataContext.DeviceType;
          break;
        case "IsConnected":
          UpdateColor();
          break;
      }
    }

    /// <summary>
    /// Small and connected picks SolidDarkShadeColor, small and disconnected picks
    /// SolidNormalwarningColor, and large always picks SolidDarkAccentColor. A missing key or a
    /// non-solid brush throws. Otherwise the background eases to that brush's color over 0.3.
    /// </summary>
    private void UpdateColor()
    {
      if (_dataContext == null)
      {
        throw new Exception("wrong datacontext");
      }

      var colorKey = _small
        ? _dataContext.IsConnected ? "SolidDarkShadeColor" : "SolidNormalwarningColor"
        : "SolidDarkAccentColor";

      var brush = TryFindResource(colorKey) as SolidColorBrush;

      if (brush == null)
      {
        throw new Exception("could not found resource");
      }

      ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, brush.Color, 0.3, GetTransitionType());
    }

    /// <summary>
    /// For example, Pc while Small gives "PcImageSmall". FindResource throws for a missing key, and
    /// the cast requires a BitmapImage.
    /// </summary>
    private void UpdateImage()
    {
      string imageName;

      switch (DeviceType)
      {
        case DeviceType.Iphone:
          imageName = "IphoneImage";
          break;
        case DeviceType.Pc:
          imageName = "PcImage";
          break;
        case DeviceType.Drive:
          imageName = "DriveImage";
          break;
        case DeviceType.Network:
          imageName = "NetworkImage";
          break;
        default:
          imageName = "UnknownImage";
          break;
      }

      imageName = imageName + (Small ? "Small" : "");

      Image = (BitmapImage) FindResource(imageName);
    }

    private static PercentHandler GetTransitionType()
    {
      return AnimationTransitions.SineEaseIn;
    }

    /// <summary>
    /// Highlights only while enabled. Leaving always restores the normal color, so a control
    /// disabled while hovered still goes back.
    /// </summary>
    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
      if (IsEnabled)
      {
        Highlight();
      }
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
      Normal();
    }

    private void Highlight()
    {
      ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorHover, 0.3,
        GetTransitionType());
    }

    private void Normal()
    {
      ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorNormal, 0.3,
        GetTransitionType());
    }
  }
}
