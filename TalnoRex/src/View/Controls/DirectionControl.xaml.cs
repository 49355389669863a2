/*
 * Shows a job's sync direction as two arrows, left for download and right for upload, each drawn
 * by a plain and a filled image, and lets mouse clicks change that direction. When the data
 * context is a SyncJobVo, the control follows its Direction through UpdateDirections into the Left
 * and Right flags. A click sets or clears one flag and writes the pair back through GetDirection.
 * Hovering eases the LeftColor or RightColor brush between two colors, and each image's color tone
 * effect is bound to its side's brush Color. Setting Small removes all mouse handlers and switches
 * the cursor to an arrow.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Artefact.Animation;
using TalnoRex.ViewModel.Vo;
using JetBrains.Annotations;
using Microsoft.Expression.Media.Effects;
using SyncApi.Internal;

namespace TalnoRex.View.Controls
{
  public partial class DirectionControl : INotifyPropertyChanged
  {
    /// <summary>
    /// Brush for both left images. ForegroundColorNormal replaces it with a new brush, and the
    /// hover handlers animate its Color.
    /// </summary>
    public static readonly DependencyProperty LeftColorProperty = DependencyProperty.Register(
      "LeftColor",
      typeof (SolidColorBrush),
      typeof (DirectionControl),
      new PropertyMetadata(null)
      );

    public static readonly DependencyProperty RightColorProperty = DependencyProperty.Register(
      "RightColor",
      typeof (SolidColorBrush),
      typeof (DirectionControl),
      new PropertyMetadata(null)
      );

    /// <summary>
    /// The hover handlers read the two colors each time they run. _left and _right hold the arrow
    /// state that GetDirection turns into a SyncDirection.
    /// </summary>
    private Color _foregroundColorNormal;
    private Color _foregroundColorHover;
    private bool _small;
    private bool _left;
    private bool _right;
    private Cursor _internalCursor;

    public DirectionControl()
    {
      InitializeComponent();
      // GetColorToneEffect binds with ElementName "Self", and this registration lets those
      // bindings find this control.
      RegisterName("Self", this);

      // In the designer no effects, handlers or DataContext subscription are set up.
      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }

      // Each image gets its own effect instance, bound to the brush of its side, so tinting a
      // brush tints both the plain and the filled image of that arrow.
      LeftImage.Effect = GetColorToneEffect(LeftColorProperty.Name);
      FilledLeftImage.Effect = GetColorToneEffect(LeftColorProperty.Name);

      RightImage.Effect = GetColorToneEffect(RightColorProperty.Name);
      FilledRightImage.Effect = GetColorToneEffect(RightColorProperty.Name);

      // Small starts false, so the control starts interactive. The Small setter detaches and
      // reattaches these handlers later.
      SetInteraction(true);

      DataContextChanged += OnDataContextChanged;

      InternalCursor = Cursors.Hand;
    }

    /// <summary>
    /// Current job, or null when the data context is not a SyncJobVo.
    /// </summary>
    private SyncJobVo _dataContext;

    private void OnDataContextChanged(object sender,
      DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      if (dependencyPropertyChangedEventArgs.OldValue != null)
      {
        var jobVo = dependencyPropertyChangedEventArgs.OldValue as SyncJobVo;
        // An old context that is not a SyncJobVo has no handler to remove.
        if (jobVo != null)
        {
          jobVo.PropertyChanged -= JobOnPropertyChanged;
        }
      }
      // A new context that is null or not a SyncJobVo leaves the control without a job, so no
      // click changes the previous one.
      _dataContext = dependencyPropertyChangedEventArgs.NewValue as SyncJobVo;
      if (_dataContext == null)
      {
        return;
      }

      _dataContext.PropertyChanged += JobOnPropertyChanged;
      // Runs once now so the arrows match the job's direction before any change event arrives.
      UpdateDirections();
    }

    private void JobOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      if (propertyChangedEventArgs.PropertyName != "Direction")
      {
        return;
      }
      UpdateDirections();
    }

    /// <summary>
    /// Left and Right raise PropertyChanged only when their value changes, so rerunning this with
    /// an unchanged direction notifies nothing.
    /// </summary>
    private void UpdateDirections()
    {
      SyncDirection direction = _dataContext.Direction;

      switch (direction)
      {
        case SyncDirection.DownloadAndUpload:
          // The mapping here must stay the inverse of GetDirection, or clicks and model updates
          // will disagree. For example, DownloadAndUpload maps to both arrows on.
          Left = Right = true;
          break;
        case SyncDirection.Download:
          Left = true;
          Right = false;
          break;
        case SyncDirection.Upload:
          Left = false;
          Right = true;
          break;
        // NotSet and any unknown direction clear both arrows.
        default:
          Left = Right = false;
          break;
      }
    }

    /// <summary>
    /// Attaches or detaches the same twelve subscriptions. Plain and filled images of one side
    /// share the enter and leave handlers but have separate MouseDown handlers, one turning the
    /// arrow on and one turning it off.
    /// </summary>
    private void SetInteraction(bool interaction)
    {
      if (interaction)
      {
        LeftImage.MouseEnter += OnMouseEnterLeftImage;
        LeftImage.MouseLeave += OnMouseLeaveLeftImage;
        LeftImage.MouseDown += OnMouseDownLeftImage;

        FilledLeftImage.MouseEnter += OnMouseEnterLeftImage;
        FilledLeftImage.MouseLeave += OnMouseLeaveLeftImage;
        FilledLeftImage.MouseDown += OnMouseDownFilledLeftImage;

        RightImage.MouseEnter += OnMouseEnterRightImage;
        RightImage.MouseLeave += OnMouseLeaveRightImage;
        RightImage.MouseDown += OnMouseDownRightImage;

        FilledRightImage.MouseEnter += OnMouseEnterRightImage;
        FilledRightImage.MouseLeave += OnMouseLeaveRightImage;
        FilledRightImage.MouseDown += OnMouseDownFilledRightImage;
      } else
      {
        LeftImage.MouseEnter -= OnMouseEnterLeftImage;
        LeftImage.MouseLeave -= OnMouseLeaveLeftImage;
        LeftImage.MouseDown -= OnMouseDownLeftImage;

        FilledLeftImage.MouseEnter -= OnMouseEnterLeftImage;
        FilledLeftImage.MouseLeave -= OnMouseLeaveLeftImage;
        FilledLeftImage.MouseDown -= OnMouseDownFilledLeftImage;

        RightImage.MouseEnter -= OnMouseEnterRightImage;
        RightImage.MouseLeave -= OnMouseLeaveRightImage;
        RightImage.MouseDown -= OnMouseDownRightImage;

        FilledRightImage.MouseEnter -= OnMouseEnterRightImage;
        FilledRightImage.MouseLeave -= OnMouseLeaveRightImage;
        FilledRightImage.MouseDown -= OnMouseDownFilledRightImage;
      }
    }

    /// <summary>
    /// Clears upload and writes the combined direction, for example DownloadAndUpload becomes Left
    /// true, Right false, giving Download. If the job then reports a Direction change,
    /// UpdateDirections sets the same flags again.
    /// </summary>
    private void OnMouseDownFilledRightImage(object sender, MouseButtonEventArgs e)
    {
      Right = false;

      _dataContext.Direction = GetDirection();
    }

    private void OnMouseDownFilledLeftImage(object sender, MouseButtonEventArgs e)
    {
      Left = false;

      _dataContext.Direction = GetDirection();
    }

    /// <summary>
    /// Sets upload and writes the combined direction, for example Download becomes Left true, Right
    /// true, giving DownloadAndUpload.
    /// </summary>
    private void OnMouseDownRightImage(object sender, MouseButtonEventArgs e)
    {
      Right = true;
      _dataContext.Direction = GetDirection();
    }

    private void OnMouseDownLeftImage(object sender, MouseButtonEventArgs e)
    {
      Left = true;
      _dataContext.Direction = GetDirection();
    }

    /// <summary>
    /// Maps the two flags back to a direction, the inverse of UpdateDirections for its four values.
    /// </summary>
    private SyncDirection GetDirection()
    {
      if (Left && Right)
      {
        return SyncDirection.DownloadAndUpload;
      }
      if (Left)
      {
        return SyncDirection.Download;
      }
      if (Right)
      {
        return SyncDirection.Upload;
      }
      // With both arrows off, the job has no direction. For example, clicking the filled left arrow
      // while the direction is Download gives NotSet.
      return SyncDirection.NotSet;
    }

    /// <summary>
    /// The plain and filled right images share this, so leaving either one eases the right brush
    /// back to the normal color over 0.3 with the shared easing.
    /// </summary>
    private void OnMouseLeaveRightImage(object sender, MouseEventArgs e)
    {
      ArtefactAnimator.AddEase(RightColor, SolidColorBrush.ColorProperty, ForegroundColorNormal, 0.3,
        GetTransitionType());
    }

    private void OnMouseEnterRightImage(object sender, MouseEventArgs e)
    {
      ArtefactAnimator.AddEase(RightColor, SolidColorBrush.ColorProperty, ForegroundColorHover, 0.3, GetTransitionType());
    }

    private void OnMouseLeaveLeftImage(object sender, MouseEventArgs e)
    {
      ArtefactAnimator.AddEase(LeftColor, SolidColorBrush.ColorProperty, ForegroundColorNormal, 0.3, GetTransitionType());
    }

    private void OnMouseEnterLeftImage(object sender, MouseEventArgs e)
    {
      ArtefactAnimator.AddEase(LeftColor, SolidColorBrush.ColorProperty, ForegroundColorHover, 0.3, GetTransitionType());
    }

    /// <summary>
    /// Shared easing curve for every hover animation in this control.
    /// </summary>
    private static PercentHandler GetTransitionType()
    {
      return AnimationTransitions.SineEaseIn;
    }

    /// <summary>
    /// Creates a new effect with zero desaturation and tone amount whose LightColor follows the
    /// named brush's Color. For example, "LeftColor" yields the path "LeftColor.Color" on the
    /// element named Self. Because LeftColor and RightColor are dependency properties, the binding
    /// follows a replaced brush as well.
    /// </summary>
    private static ColorToneEffect GetColorToneEffect(string colorProperty)
    {
      var colorToneEffect = new ColorToneEffect
      {
        Desaturation = 0.0,
        ToneAmount = 0.0
      };

      var binding = new Binding(colorProperty + ".Color") {ElementName = "Self"};

      BindingOperations.SetBinding(colorToneEffect, ColorToneEffect.LightColorProperty, binding);
      return colorToneEffect;
    }

    /// <summary>
    /// Raises RightMargin so bindings read it again after the control has loaded.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      OnPropertyChanged("RightMargin");
    }

    /// <summary>
    /// Computed on each read: (32,10,0,0) when small, (84,26,0,0) otherwise. The Small setter
    /// raises a notification for it.
    /// </summary>
    public Thickness RightMargin
    {
      get { return Small ? new Thickness(32, 10, 0, 0) : new Thickness(84, 26, 0, 0); }
    }

    /// <summary>
    /// Replacing both brushes with new ones of the normal color also drops any hover tint currently
    /// on them.
    /// </summary>
    public Color ForegroundColorNormal
    {
      get { return _foregroundColorNormal; }
      set
      {
        if (value.Equals(_foregroundColorNormal))
        {
          return;
        }
        _foregroundColorNormal = value;
        LeftColor = new SolidColorBrush(value);
        RightColor = new SolidColorBrush(value);

        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Only stored. It is applied the next time the pointer enters an arrow.
    /// </summary>
    public Color ForegroundColorHover
    {
      get { return _foregroundColorHover; }
      set
      {
        if (value.Equals(_foregroundColorHover))
        {
          return;
        }
        _foregroundColorHover = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// True makes the arrows display only, with an Arrow cursor and no handlers. False restores the
    /// Hand cursor and the handlers. The early return on an unchanged value keeps SetInteraction
    /// from adding the same handlers twice.
    /// </summary>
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

        InternalCursor = value ? Cursors.Arrow : Cursors.Hand;

        SetInteraction(!value);

        OnPropertyChanged("RightMargin");
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Download arrow state, raising PropertyChanged only on a real change.
    /// </summary>
    public bool Left
    {
      get { return _left; }
      set
      {
        if (value.Equals(_left))
        {
          return;
        }
        _left = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Upload arrow state, raising PropertyChanged only on a real change.
    /// </summary>
    public bool Right
    {
      get { return _right; }
      set
      {
        if (value.Equals(_right))
        {
          return;
        }
        _right = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Cursor exposed for binding and switched by Small.
    /// </summary>
    public Cursor InternalCursor
    {
      get { return _internalCursor; }
      set
      {
        if (Equals(value, _internalCursor))
        {
          return;
        }
        _internalCursor = value;
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copies the handler to a local first, so an unsubscribe between the null check and the call
    /// cannot leave a null delegate. CallerMemberName supplies the calling property's name.
    /// </summary>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Brush for both right images, replaced by ForegroundColorNormal and animated by the right
    /// hover handlers.
    /// </summary>
    public SolidColorBrush RightColor
    {
      get { return (SolidColorBrush) GetValue(RightColorProperty); }
      set { SetValue(RightColorProperty, value); }
    }

    public SolidColorBrush LeftColor
    {
      get { return (SolidColorBrush) GetValue(LeftColorProperty); }
      set { SetValue(LeftColorProperty, value); }
    }

  }
}
