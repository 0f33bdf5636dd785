using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Markup;

[assembly : AssemblyCompany("Example Company")]
[assembly : AssemblyVersion("1.0.0.0")]
[assembly : AssemblyFileVersion("1.0.0.0")]
[assembly : AssemblyCopyright("Copyright 2013")]
[assembly : AssemblyDescription("项目描述")]
[assembly : AssemblyProduct("NetExam")]
[assembly : ComVisible(false)]
[assembly : SecurityRules(SecurityRuleSet.Level2)]
[assembly : SecurityTransparent]
[assembly: XmlnsDefinition("http://wpfcontrols.example/winfx/2016/controls", "Dorleria.WpfControls")]
[assembly: XmlnsPrefix("http://wpfcontrols.example/winfx/2016/controls", "fwc")]
