// Stand-in for Xamarin.Essentials (see XamarinEssentials.csproj).
