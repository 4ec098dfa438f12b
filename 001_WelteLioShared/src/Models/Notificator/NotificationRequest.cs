using System.ComponentModel.DataAnnotations;

namespace WelteLio.Shared.Models.Notificator;
