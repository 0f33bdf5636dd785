// Stand-in for Catel.MVVM 4 (not served): the non-WPF dispatcher and keyboard are seen by the non-WPF view models only.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Dorleria.NetExam.ViewModels")]
