/*
 * Tracks how many users hold one input channel and reports IsUsed, which is never true for None.
 */
using Prism.Mvvm;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria.ViewModels
{
	public class Ls346InputSelectionViewModel : BindableBase
	{
		public Ls346InputSelectionViewModel(Ls346InputChannel input)
		{
			Input = input;
		}

		public Ls346InputChannel Input { get; }

		public string Name => Input.GetDescription();

		public int UsageCount { get; private set; }

		public bool IsUsed => UsageCount > 0 && Input != Ls346InputChannel.None;

		public void Use()
		{
			UsageCount++;
			RaisePropertyChanged(nameof(IsUsed));
		}

		/// <summary>
		/// A count already at zero is left unchanged, so extra releases have no effect.
		/// </summary>
		public void Release()
		{
			if (UsageCount > 0)
			{
				UsageCount--;
				RaisePropertyChanged(nameof(IsUsed));
			}
		}
	}
}
