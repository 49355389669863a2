// Stand-in for Microsoft Expression's ColorToneEffect, which no registry serves. Its tone shader
// is rendering, which is not rebuilt: the effect holds its settings and its pixel shader draws the
// element as it is.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Microsoft.Expression.Media.Effects
{
    public class ColorToneEffect : ShaderEffect
    {
        /// <summary>
        /// A ps_2_0 pixel shader that returns the input's colour: dcl t0.xy, dcl_2d s0,
        /// texld r0, t0, s0, mov oC0, r0.
        /// </summary>
        private static readonly uint[] PassThroughShader =
        {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x02000001, 0x800F0800, 0x80E40000,
            0x0000FFFF
        };

        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty(nameof(Input), typeof(ColorToneEffect), 0);

        public static readonly DependencyProperty DesaturationProperty =
            DependencyProperty.Register(nameof(Desaturation), typeof(double), typeof(ColorToneEffect), new PropertyMetadata(0.5));

        public static readonly DependencyProperty ToneAmountProperty =
            DependencyProperty.Register(nameof(ToneAmount), typeof(double), typeof(ColorToneEffect), new PropertyMetadata(0.5));

        public static readonly DependencyProperty LightColorProperty =
            DependencyProperty.Register(nameof(LightColor), typeof(Color), typeof(ColorToneEffect), new PropertyMetadata(Colors.White));

        public ColorToneEffect()
        {
            var bytes = new byte[PassThroughShader.Length * sizeof(uint)];
            Buffer.BlockCopy(PassThroughShader, 0, bytes, 0, bytes.Length);
            var shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(bytes));
            PixelShader = shader;
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public double Desaturation
        {
            get { return (double)GetValue(DesaturationProperty); }
            set { SetValue(DesaturationProperty, value); }
        }

        public double ToneAmount
        {
            get { return (double)GetValue(ToneAmountProperty); }
            set { SetValue(ToneAmountProperty, value); }
        }

        public Color LightColor
        {
            get { return (Color)GetValue(LightColorProperty); }
            set { SetValue(LightColorProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ColorToneEffect();
        }
    }
}
